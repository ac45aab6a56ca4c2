/*
 * Model of a request to call a method identified by a hash with an argument array. The constructor
 * rejects an empty hash or a null array by logging and throwing, so any instance holds both. The
 * setters are private, so values are set only at construction.
 */
using Taldaro.Engage.RuntimeExecution.Core;
using Serilog;
using System;

namespace Taldaro.Engage.ProxyCommander.Messaging.MessageModel.Request
{
    internal class InvokeFunctionRequest : ProxyCommanderRequest
    {
        public override ProxyCommanderMessageType Type { get; } = ProxyCommanderMessageType.InvokeFunction;

        public InvokeFunctionRequest
        (
            string methodHash,
            object[] parameters
        )
        {
            // An empty array passes, as for a method without parameters; only null is refused.
            if (string.IsNullOrEmpty(methodHash) ||
                parameters == null)
            {
                Log.Error("InvokeFunctionRequest(): Invalid parameters.");
                throw new Exception("InvokeFunctionRequest(): Invalid parameters.");
            }

            MethodHash = methodHash;
            Parameters = parameters;
        }

        public string MethodHash { get; private set; }

        public object[] Parameters { get; private set; }
    }
}
