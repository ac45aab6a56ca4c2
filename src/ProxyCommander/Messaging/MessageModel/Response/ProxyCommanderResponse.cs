/*
 * Common base for the response models: each subclass supplies its message type, and subclass
 * constructors set the status through the protected setter.
 */
namespace Taldaro.Engage.ProxyCommander.Messaging.MessageModel.Response
{
    internal abstract class ProxyCommanderResponse
    {
        public abstract ProxyCommanderMessageType Type { get; }

        public ProxyCommanderResponseStatus Status { get; protected set; }
    }
}
