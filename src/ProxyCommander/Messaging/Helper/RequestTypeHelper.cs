/*
 * Maps each message type to its concrete request DTO class, covering the same four types the
 * request converter handles. Any other value logs a warning and returns null, so callers must
 * check the result before using it.
 */
using Taldaro.Engage.ProxyCommander.Messaging.MessageDto.Request;
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel;
using Serilog;
using System;

namespace Taldaro.Engage.ProxyCommander.Messaging.Helper
{
    internal class RequestTypeHelper
    {
        public static Type GetRequestDtoType(ProxyCommanderMessageType type)
        {
            switch (type)
            {
                case ProxyCommanderMessageType.HandShake:
                    return typeof(HandShakeRequestDto);
                case ProxyCommanderMessageType.InitializeExecutor:
                    return typeof(InitializeExecutorRequestDto);
                case ProxyCommanderMessageType.InvokeFunction:
                    return typeof(InvokeFunctionRequestDto);
                case ProxyCommanderMessageType.VerifyInterfaceIntegrity:
                    return typeof(VerifyInterfaceIntegrityRequestDto);
                // Reached for enum values without a case, including any added to
                // ProxyCommanderMessageType later but not listed here.
                default:
                    Log.Warning("GetRequestDtoType: Unknown type.");
                    return null;
            }

        }
    }
}
