/*
 * Request model a client sends to open a session, carrying its identifier and version; the server
 * compares only the identifier. The constructor logs and throws when the id is empty or the
 * version is null.
 */
using Serilog;
using System;

namespace Taldaro.Engage.ProxyCommander.Messaging.MessageModel.Request
{
    internal class HandShakeRequest : ProxyCommanderRequest
    {
        public HandShakeRequest(string clientId, Version clientVersion)
        {
            // Both values are required, so a constructed instance never holds a null version.
            if (string.IsNullOrEmpty(clientId) || clientVersion == null)
            {
                Log.Error($"HandShakeRequest(): Invalid parameters.");
                throw new Exception("HandShakeRequest(): Invalid parameters.");
            }

            ClientId = clientId;
            ClientVersion = clientVersion;
        }

        public override ProxyCommanderMessageType Type { get; }

        public string ClientId { get; private set; }

        public Version ClientVersion { get; private set; }
    }
}
