/*
 * Wraps request models into ValueSet packets and unwraps them again. Packing converts the model to
 * a DTO, serializes that DTO to JSON, and stores the JSON under a content key next to a marker
 * entry that labels the packet as a request. Unpacking checks the marker, reads the JSON and
 * reverses both steps. Failures are logged and reported as a null result rather than thrown.
 */
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel.Request;
using Taldaro.Engage.ProxyCommander.Messaging.Serialization;
using Serilog;
using System;
using Windows.Foundation.Collections;

namespace Taldaro.Engage.ProxyCommander.Messaging.MessagePacker
{
    internal class RequestPacker
    {
        /// <summary>
        /// The response packer uses the same marker key; its value, Request or Response, is what
        /// tells the two packet kinds apart.
        /// </summary>
        private const string ProxyCommanderMessageString = "ProxyCommanderMessage";

        private const string ProxyCommanderRequestString = "Request";

        private const string ProxyCommanderRequestContentString = "RequestContent";

        public static ValueSet PackRequest(ProxyCommanderRequest requestMessage)
        {
            try
            {
                if (requestMessage == null) { throw new Exception("Null input"); }

                ValueSet packet = new ValueSet();
                packet.Add(ProxyCommanderMessageString, ProxyCommanderRequestString);

                string requestContentString = RequestSerializer.SerializeRequestDto(
                    Conversion.Request.RequestConverter.ToDto(requestMessage));
                // The serializer returns null instead of throwing on failure, so an empty result
                // is the only sign that serialization failed.
                if (string.IsNullOrEmpty(requestContentString)) { throw new Exception("Failed to prepare request content"); }

                packet.Add(ProxyCommanderRequestContentString, requestContentString);
                return packet;
            }
            catch (Exception ex)
            {
                Log.Error($"PackRequest Error: {ex.Message}.");
                return null;
            }
        }

        public static ProxyCommanderRequest UnpackRequest(ValueSet requestPacket)
        {
            try
            {
                if (requestPacket == null) { throw new Exception("Null input"); }
                if (!IsRequestPacket(requestPacket)) { throw new Exception("Not a request packet"); }
                // The direct cast makes a non-string content value throw InvalidCastException,
                // which the catch below turns into a null result.
                if (!requestPacket.TryGetValue(ProxyCommanderRequestContentString, out var requestContent) || string.IsNullOrEmpty((string)requestContent)) { throw new Exception("No content"); }

                var unpackedDto = Conversion.Request.RequestConverter.ToModel(RequestSerializer.DeserializeRequestDto((string)requestContent));
                if (unpackedDto == null) { throw new Exception("Failed to unpack request content"); }

                return unpackedDto;
            }
            catch (Exception ex)
            {
                Log.Error($"UnpackRequest Error: {ex.Message}.");
                return null;
            }
        }

        public static bool IsRequestPacket(ValueSet packet)
        {
            if (packet == null) { return false; }
            // The as cast yields null for a non-string marker, so such a packet is rejected
            // without an exception.
            return packet.TryGetValue(ProxyCommanderMessageString, out var verifier) && verifier as string == ProxyCommanderRequestString;
        }
    }
}
