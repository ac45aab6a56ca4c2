/*
 * Request with no payload beyond its fixed type, asking the server to start its runtime executor.
 */
namespace Taldaro.Engage.ProxyCommander.Messaging.MessageModel.Request
{
    internal class InitializeExecutorRequest : ProxyCommanderRequest
    {
        public override ProxyCommanderMessageType Type { get; } = ProxyCommanderMessageType.InitializeExecutor;
    }
}
