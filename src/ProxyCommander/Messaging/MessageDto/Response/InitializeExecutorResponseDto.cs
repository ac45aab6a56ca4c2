/*
 * Wire form of the executor initialization reply: the implementation's identifier and version as
 * text, with Status from the base class and Type fixed to InitializeExecutor.
 */
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel;
using System.Text.Json.Serialization;

namespace Taldaro.Engage.ProxyCommander.Messaging.MessageDto.Response
{
    internal class InitializeExecutorResponseDto : ProxyCommanderResponseDto
    {
        public string ImplementationId { get; set; }
        /// <summary>
        /// Must parse as a System.Version, because ResponseConverter feeds it to the Version
        /// constructor.
        /// </summary>
        public string ImplementationVersion { get; set; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public override ProxyCommanderMessageType Type { get; } = ProxyCommanderMessageType.InitializeExecutor;

        public InitializeExecutorResponseDto()
        {
        }
    }
}
