/*
 * Wire form of the handshake request: the client identifier and its version as a string, built and
 * read by RequestConverter. Type is written as the enum member name.
 */
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel;
using System.Text.Json.Serialization;

namespace Taldaro.Engage.ProxyCommander.Messaging.MessageDto.Request
{
    internal class HandShakeRequestDto : ProxyCommanderRequestDto
    {
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public override ProxyCommanderMessageType Type { get; }

        public string ClientId { get; set; }

        public string ClientVersion { get; set; }


        public HandShakeRequestDto()
        {
        }
    }
}
