/*
 * Entry point for raw request packets: it unpacks a ValueSet into a request model, hands it to the
 * callback the server installed, and packs the returned response into a ValueSet. Without a
 * callback, or on any failure, it returns null.
 */
using Taldaro.Engage.ProxyCommander.Messaging.MessagePacker;
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel.Request;
using Serilog;
using System;
using Windows.Foundation.Collections;

namespace Taldaro.Engage.ProxyCommander.Server
{
    internal class RequestReceiver
    {
        public RequestReceivedCallback RequestReceivedCallback { get; set; }

        public ValueSet SignalRequestReceived(ValueSet receivedRequestPacket)
        {
            if (RequestReceivedCallback == null)
            {
                Log.Warning($"RequestReceiver: Empty Callback.");
                return null;
            }

            try
            {
                ProxyCommanderRequest unpackedRequest = RequestPacker.UnpackRequest(receivedRequestPacket);

                // A packet that fails to unpack reaches the callback as null; the server then
                // returns null, and PackResponse turns that into a null packet.
                return ResponsePacker.PackResponse(RequestReceivedCallback(unpackedRequest));
            }
            catch (Exception ex)
            {
                Log.Error($"RequestReceiver: Exception: {ex.Message}.");
                return null;
            }
        }
    }
}
