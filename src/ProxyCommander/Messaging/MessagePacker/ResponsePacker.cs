/*
 * Wraps response models into ValueSet packets and unwraps them again, mirroring the request
 * packer. Packing converts the model to a DTO, serializes it to JSON, and stores the JSON beside a
 * marker entry whose value labels the packet as a response. Unpacking checks that marker first,
 * then deserializes and converts the content back into a model. Any failure is logged and returned
 * as null, so callers test for null instead of catching.
 */
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel.Response;
using Taldaro.Engage.ProxyCommander.Messaging.Serialization;
using Serilog;
using System;
using Windows.Foundation.Collections;

namespace Taldaro.Engage.ProxyCommander.Messaging.MessagePacker
{
    internal class ResponsePacker
    {
        /// <summary>
        /// This is the same marker key the request packer writes, and a single string value cannot
        /// equal both Request and Response, so IsRequestPacket and IsResponsePacket never both
        /// accept one packet.
        /// </summary>
        private const string ProxyCommanderMessageString = "ProxyCommanderMessage";

        private const string ProxyCommanderResponseString = "Response";

        private const string ProxyCommanderResponseContentString = "ResponseContent";

        public static ValueSet PackResponse(ProxyCommanderResponse responseMessage)
        {
            try
            {
                if (responseMessage == null) { throw new Exception("Null input"); }

                ValueSet packet = new ValueSet();
                packet.Add(ProxyCommanderMessageString, ProxyCommanderResponseString);

                string responseContentString = ResponseSerializer.SerializeResponseDto(
                    Conversion.Response.ResponseConverter.ToDto(responseMessage));
                // The serializer logs and returns null on failure instead of throwing, so the
                // failure is detected here.
                if (string.IsNullOrEmpty(responseContentString)) { throw new Exception("Failed to prepare response content"); }

                packet.Add(ProxyCommanderResponseContentString, responseContentString);
                return packet;
            }
            catch (Exception ex)
            {
                Log.Error($"PackResponse Error: {ex.Message}.");
                return null;
            }
        }

        public static ProxyCommanderResponse UnpackResponse(ValueSet responsePacket)
        {
            try
            {
                if (responsePacket == null) { throw new Exception("Null input"); }
                if (!IsResponsePacket(responsePacket)) { throw new Exception("Not a response packet"); }
                // A content value that is not a string makes the cast throw InvalidCastException,
                // which the catch turns into a null result.
                if (!responsePacket.TryGetValue(ProxyCommanderResponseContentString, out var responseContent) || string.IsNullOrEmpty((string)responseContent)) { throw new Exception("No content"); }

                var unpackedDto = Conversion.Response.ResponseConverter.ToModel(ResponseSerializer.DeserializeResponseDto((string)responseContent));
                // A null from the converter counts as a failure and takes the same logged,
                // null-returning path.
                if (unpackedDto == null) { throw new Exception("Failed to unpack response content"); }

                return unpackedDto;
            }
            catch (Exception ex)
            {
                Log.Error($"UnpackResponse Error: {ex.Message}.");
                return null;
            }
        }

        public static bool IsResponsePacket(ValueSet packet)
        {
            if (packet == null) { return false; }
            // The as cast turns a non-string marker into null, so the comparison fails and no
            // exception is raised.
            return packet.TryGetValue(ProxyCommanderMessageString, out var verifier) && verifier as string == ProxyCommanderResponseString;
        }
    }
}
