/*
 * Wire form of a function call result: the method hash and the return values serialized into one
 * string, which ResponseConverter decodes against the method's return type.
 */
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel;
using System.Text.Json.Serialization;

namespace Taldaro.Engage.ProxyCommander.Messaging.MessageDto.Response
{
    internal class InvokeFunctionResponseDto : ProxyCommanderResponseDto
    {
        public string MethodHash { get; set; }

        public string SerializedReturnValues { get; set; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public override ProxyCommanderMessageType Type { get; } = ProxyCommanderMessageType.InvokeFunction;

        public InvokeFunctionResponseDto()
        {
        }
    }
}
