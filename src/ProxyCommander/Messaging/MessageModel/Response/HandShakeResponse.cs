/*
 * Server's reply to a handshake, carrying a status plus the server's identifier and version. The
 * status says whether the client was accepted. The id and version are required, and the
 * constructor logs and throws when either is missing.
 */
using Serilog;
using System;

namespace Taldaro.Engage.ProxyCommander.Messaging.MessageModel.Response
{
    internal class HandShakeResponse : ProxyCommanderResponse
    {
        public HandShakeResponse(ProxyCommanderResponseStatus status, string serverId, Version serverVersion)
        {
            if (string.IsNullOrEmpty(serverId) || serverVersion == null)
            {
                Log.Error($"HandShakeResponse(): Invalid parameters.");
                throw new Exception("HandShakeResponse(): Invalid parameters.");
            }

            Status = status;
            ServerId = serverId;
            ServerVersion = serverVersion;
        }

        public override ProxyCommanderMessageType Type { get; }

        public string ServerId { get; private set; }

        public Version ServerVersion { get; private set; }
    }
}
