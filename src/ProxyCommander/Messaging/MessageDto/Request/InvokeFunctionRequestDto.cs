/*
 * Wire form of a function call: the method hash plus the argument array already serialized to one
 * string by ObjectArraySerializer, using types from the method's signature.
 */
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel;
using System.Text.Json.Serialization;

namespace Taldaro.Engage.ProxyCommander.Messaging.MessageDto.Request
{
    internal class InvokeFunctionRequestDto : ProxyCommanderRequestDto
    {
        public string MethodHash { get; set; }

        public string SerializedParameters { get; set; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public override ProxyCommanderMessageType Type { get; } = ProxyCommanderMessageType.InvokeFunction;

        public InvokeFunctionRequestDto()
        {
        }
    }
}
