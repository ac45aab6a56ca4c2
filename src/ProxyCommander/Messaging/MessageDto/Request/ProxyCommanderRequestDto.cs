/*
 * Base of all request DTOs; subclasses supply the read-only Type, which the converter attribute
 * serializes as the enum member name rather than a number.
 */
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel;
using System.Text.Json.Serialization;

namespace Taldaro.Engage.ProxyCommander.Messaging.MessageDto.Request
{
    internal abstract class ProxyCommanderRequestDto
    {
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public abstract ProxyCommanderMessageType Type { get; }

        protected ProxyCommanderRequestDto()
        {
        }
    }
}
