/*
 * Model of a request to verify an interface by identifier, version and signature. The constructor
 * checks all three, logs an error and throws if any is missing, so an instance always holds a
 * non-empty id and signature and a non-null version. The private setters keep these values fixed
 * after construction.
 */
using Taldaro.Engage.RuntimeExecution.Core;
using Serilog;
using System;

namespace Taldaro.Engage.ProxyCommander.Messaging.MessageModel.Request
{
    internal class VerifyInterfaceIntegrityRequest : ProxyCommanderRequest
    {
        public override ProxyCommanderMessageType Type { get; } = ProxyCommanderMessageType.VerifyInterfaceIntegrity;

        public VerifyInterfaceIntegrityRequest
        (
            string interfaceId,
            Version interfaceVersion,
            string interfaceSignature
        )
        {
            // Empty strings are refused the same as null; the version is only checked for null, so
            // Version 0.0 is accepted.
            if (string.IsNullOrEmpty(interfaceId) ||
                interfaceVersion == null ||
                string.IsNullOrEmpty(interfaceSignature))
            {
                Log.Error("VerifyInterfaceIntegrityRequest(): Invalid parameters.");
                throw new Exception("VerifyInterfaceIntegrityRequest(): Invalid parameters.");
            }

            InterfaceId = interfaceId;
            InterfaceVersion = interfaceVersion;
            InterfaceSignature = interfaceSignature;
        }

        public string InterfaceId { get; private set; }

        public Version InterfaceVersion { get; private set; }

        public string InterfaceSignature { get; private set; }
    }
}
