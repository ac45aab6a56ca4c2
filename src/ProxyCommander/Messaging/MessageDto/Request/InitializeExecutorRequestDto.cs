/*
 * Wire form of the executor initialization request; it carries only its Type, fixed to
 * InitializeExecutor and serialized as the enum member name.
 */
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel;
using System.Text.Json.Serialization;

namespace Taldaro.Engage.ProxyCommander.Messaging.MessageDto.Request
{
    internal class InitializeExecutorRequestDto : ProxyCommanderRequestDto
    {
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public override ProxyCommanderMessageType Type { get; } = ProxyCommanderMessageType.InitializeExecutor;

        public InitializeExecutorRequestDto()
        {
        }
    }
}
