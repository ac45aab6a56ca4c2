/*
 * Abstract base of request models; each subclass fixes its message Type.
 */
namespace Taldaro.Engage.ProxyCommander.Messaging.MessageModel.Request
{
    internal abstract class ProxyCommanderRequest
    {
        public abstract ProxyCommanderMessageType Type { get; }

        protected ProxyCommanderRequest()
        {
        }
    }
}
