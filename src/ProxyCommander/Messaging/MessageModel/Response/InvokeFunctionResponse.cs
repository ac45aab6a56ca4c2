/*
 * Reply to a function invocation that echoes the method hash and carries the call's result in an
 * array.
 */
using Serilog;
using System;

namespace Taldaro.Engage.ProxyCommander.Messaging.MessageModel.Response
{
    internal class InvokeFunctionResponse : ProxyCommanderResponse
    {
        public override ProxyCommanderMessageType Type { get; } = ProxyCommanderMessageType.InvokeFunction;

        public InvokeFunctionResponse(ProxyCommanderResponseStatus status, string methodHash, object[] returnValues)
        {
            // The array must hold exactly one element, which may itself be null; the server always
            // wraps its single return value, for example new object[] { null } after a failed
            // start, to meet this check.
            if (string.IsNullOrEmpty(methodHash) || returnValues == null || returnValues.Length != 1)
            {
                Log.Error($"InvokeFunctionResponse(): Invalid parameters.");
                throw new Exception("InvokeFunctionResponse(): Invalid parameters.");
            }

            Status = status;
            MethodHash = methodHash;
            ReturnValues = returnValues;
        }

        public string MethodHash { get; private set; }

        public object[] ReturnValues { get; private set; }
    }
}
