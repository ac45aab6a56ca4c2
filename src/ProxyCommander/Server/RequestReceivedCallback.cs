using Taldaro.Engage.ProxyCommander.Messaging.MessageModel.Request;
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel.Response;

namespace Taldaro.Engage.ProxyCommander.Server
{
    /// <summary>
    /// Callback function delegate invokable when server receives requests. Caller should provide a connection that understands how to handle ProxyCommander requests
    /// </summary>
    /// <param name="receivedRequest">Request received at handling end</param>
    /// <returns>Response to request</returns>
    internal delegate ProxyCommanderResponse RequestReceivedCallback(ProxyCommanderRequest receivedRequest);

}
