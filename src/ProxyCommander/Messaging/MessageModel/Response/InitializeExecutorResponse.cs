/*
 * Reply to an executor initialization request, carrying a status and the identifier and version of
 * the executor's implementation.
 */
using System;

namespace Taldaro.Engage.ProxyCommander.Messaging.MessageModel.Response
{
    internal class InitializeExecutorResponse : ProxyCommanderResponse
    {
        public override ProxyCommanderMessageType Type { get; } = ProxyCommanderMessageType.InitializeExecutor;

        /// <summary>
        /// Nothing is validated here, because the server passes a null id and version alongside a
        /// Failed status when the executor could not be started.
        /// </summary>
        public InitializeExecutorResponse(ProxyCommanderResponseStatus status, string implementationId, Version implementationVersion)
        {
            Status = status;
            ImplementationId = implementationId;
            ImplementationVersion = implementationVersion;
        }

        public string ImplementationId { get; private set; }

        public Version ImplementationVersion { get; private set; }
    }
}
