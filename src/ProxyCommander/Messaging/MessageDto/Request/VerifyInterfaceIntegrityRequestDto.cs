/*
 * Wire form of an interface integrity check: identifier, version text and signature as strings,
 * with Type fixed to VerifyInterfaceIntegrity. RequestConverter parses InterfaceVersion back into
 * a System.Version.
 */
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel;
using System.Text.Json.Serialization;

namespace Taldaro.Engage.ProxyCommander.Messaging.MessageDto.Request
{
    internal class VerifyInterfaceIntegrityRequestDto : ProxyCommanderRequestDto
    {
        public string InterfaceId { get; set; }

        public string InterfaceVersion { get; set; }

        public string InterfaceSignature { get; set; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public override ProxyCommanderMessageType Type { get; } = ProxyCommanderMessageType.VerifyInterfaceIntegrity;

        public VerifyInterfaceIntegrityRequestDto()
        {
        }
    }
}
