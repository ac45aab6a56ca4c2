/*
 * Wire form of the integrity check reply; it carries only the inherited Status, with Type fixed to
 * VerifyInterfaceIntegrity and written as the enum member name.
 */
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel;
using System.Text.Json.Serialization;

namespace Taldaro.Engage.ProxyCommander.Messaging.MessageDto.Response
{
    internal class VerifyInterfaceIntegrityResponseDto : ProxyCommanderResponseDto
    {
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public override ProxyCommanderMessageType Type { get; } = ProxyCommanderMessageType.VerifyInterfaceIntegrity;

        public VerifyInterfaceIntegrityResponseDto()
        {
        }
    }
}
