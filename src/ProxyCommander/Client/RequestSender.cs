using System;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using Serilog;
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel.Request;
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel.Response;
using Taldaro.Engage.ProxyCommander.Messaging.MessagePacker;
using Windows.Foundation.Collections;

namespace Taldaro.Engage.ProxyCommander.Client
{
    /// <summary>
    /// Delegate for functions for sending request packets to server asynchronously. Generally used for transmitting request packet and for waiting for response packet
    /// </summary>
    /// <param name="requestPacket">Request packet to send for transmission</param>
    /// <returns>Async task to do the actual work</returns>
    internal delegate Task<ValueSet> SendRequestPacketAsyncDelegate(ValueSet requestPacket);

    ///<summary>
    /// Encapsulated API for sending requests to server, goal is to hide the underlying OS IPC API used in communicating to server and to improve our ProxyCommander API usability
    /// </summary>
    internal class RequestSender
    {
        /// <summary>
        /// Function responsible for sending request packets to Proxy Commander server and getting response packets back
        /// </summary>
        private SendRequestPacketAsyncDelegate sendRequestPacketFunction;

        /// <summary>
        /// Construct request sender object
        /// </summary>
        /// <param name="sendRequestPacketFunction">Function that can send request packets to server and get responses back</param>
        public RequestSender(SendRequestPacketAsyncDelegate sendRequestPacketFunction)
        {
            this.sendRequestPacketFunction = sendRequestPacketFunction;
        }

        /// <summary>
        /// Send request to server asynchronously and returns response
        /// </summary>
        /// <param name="request">Request data to send</param>
        /// <returns>Async task to do the actual work</returns>
        public async Task<ProxyCommanderResponse> SendRequestAsync(ProxyCommanderRequest request)
        {
            // A sender built with no delegate returns null for every request, which the client
            // turns into an error.
            if (sendRequestPacketFunction == null)
            {
                Log.Warning($"{nameof(RequestSender)}(): Empty delegate.");
                return null;
            }

            // Encapsulate all OS communication API to make the calling APIs cleaner
            try
            {
                ValueSet requestPacket = RequestPacker.PackRequest(request);
                ValueSet responsePacket = await sendRequestPacketFunction(requestPacket);
                return ResponsePacker.UnpackResponse(responsePacket);
            }
            catch (Exception e)
            {
                Log.Error($"{nameof(RequestSender)}: Exception: {e.Message}.");
                return null;
            }
        }


    }
}
