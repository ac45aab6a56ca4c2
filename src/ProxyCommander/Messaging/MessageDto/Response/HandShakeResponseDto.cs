/*
 * Wire form of the handshake reply: server identifier and version string, plus the Status
 * inherited from the response base. ResponseConverter parses ServerVersion back into a
 * System.Version.
 */
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel;
using System.Text.Json.Serialization;

namespace Taldaro.Engage.ProxyCommander.Messaging.MessageDto.Response
{
    internal class HandShakeResponseDto : ProxyCommanderResponseDto
    {
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public override ProxyCommanderMessageType Type { get; }

        public string ServerId { get; set; }

        public string ServerVersion { get; set; }


        public HandShakeResponseDto()
        {
        }
    }
}
