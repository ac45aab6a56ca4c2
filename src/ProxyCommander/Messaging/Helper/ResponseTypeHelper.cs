/*
 * Maps each message type to its concrete response DTO class, in step with the four cases in the
 * response converter. An unlisted value logs a warning and returns null, so callers must handle a
 * missing type.
 */
using Serilog;
using System;
using Taldaro.Engage.ProxyCommander.Messaging.MessageDto.Request;
using Taldaro.Engage.ProxyCommander.Messaging.MessageDto.Response;
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel;

namespace Taldaro.Engage.ProxyCommander.Messaging.Helper
{
    internal class ResponseTypeHelper
    {
        public static Type GetResponseDtoType(ProxyCommanderMessageType type)
        {
            switch (type)
            {
                case ProxyCommanderMessageType.HandShake:
                    return typeof(HandShakeResponseDto);
                case ProxyCommanderMessageType.InitializeExecutor:
                    return typeof(InitializeExecutorResponseDto);
                case ProxyCommanderMessageType.InvokeFunction:
                    return typeof(InvokeFunctionResponseDto);
                case ProxyCommanderMessageType.VerifyInterfaceIntegrity:
                    return typeof(VerifyInterfaceIntegrityResponseDto);
                // Returns null rather than throwing, leaving the decision to the caller.
                default:
                    Log.Warning("GetResponseDtoType: Unknown type.");
                    return null;
            }

        }
    }
}
