/*
 * Base of all response DTOs: an abstract Type supplied by each subclass and a settable Status
 * shared by every reply, both serialized as enum member names rather than numbers.
 */
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel;
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel.Response;
using System.Text.Json.Serialization;

namespace Taldaro.Engage.ProxyCommander.Messaging.MessageDto.Response
{
    internal abstract class ProxyCommanderResponseDto
    {
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public abstract ProxyCommanderMessageType Type { get; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public ProxyCommanderResponseStatus Status { get; set; }

        protected ProxyCommanderResponseDto()
        {
        }
    }
}
