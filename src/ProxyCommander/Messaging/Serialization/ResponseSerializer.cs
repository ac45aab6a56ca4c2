/*
 * Turns response DTOs into JSON and back, picking the concrete DTO class from the message type.
 * Serializing uses the DTO's own Type to look up the class. Deserializing parses the text once to
 * read its Type property, resolves the class, and only then deserializes the full text as that
 * class. The public methods log failures and return null, while the private type reader rethrows
 * so that its caller takes that path.
 */
using Taldaro.Engage.ProxyCommander.Messaging.Helper;
using Taldaro.Engage.ProxyCommander.Messaging.MessageDto.Response;
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel;
using Serilog;
using System;
using System.Text.Json;

namespace Taldaro.Engage.ProxyCommander.Messaging.Serialization
{
    internal class ResponseSerializer
    {
        /// <summary>
        /// Deserialization reads the message type from this property, so the serialized Type must
        /// appear under exactly this name as a JSON string.
        /// </summary>
        private const string ProxyCommanderResponseTypePropertyName = "Type";

        public static string SerializeResponseDto(ProxyCommanderResponseDto responseDto)
        {
            try
            {
                if (responseDto == null) { throw new Exception("Null input"); }
                var responseDtoType = ResponseTypeHelper.GetResponseDtoType(responseDto.Type);
                if (responseDtoType == null) { throw new Exception("Failed to obtain dto type"); }

                var options = new JsonSerializerOptions()
                { WriteIndented = true };

                // Giving the concrete type makes subclass properties such as ServerId or
                // ReturnValues appear in the output; serializing as the base type would write only
                // the base members.
                var jsonString = JsonSerializer.Serialize(responseDto, responseDtoType, options);
                if (string.IsNullOrEmpty(jsonString) || jsonString == "null") { throw new Exception("Null output"); }

                return jsonString;
            }
            catch (Exception ex)
            {
                Log.Error($"SerializeResponseDto Error: {ex.Message}.");
                return null;
            }
        }

        public static ProxyCommanderResponseDto DeserializeResponseDto(string serializedResponseDto)
        {
            try
            {
                if (string.IsNullOrEmpty(serializedResponseDto) || serializedResponseDto == "null") { throw new Exception("Null input"); }

                // Resolving the class from the embedded Type is what lets a single entry point
                // return the right response subclass.
                var responseDtoType = ResponseTypeHelper.GetResponseDtoType(GetResponseType(serializedResponseDto));
                if (responseDtoType == null) { throw new Exception("Failed to obtain dto type"); }

                var options = new JsonSerializerOptions()
                { WriteIndented = true };

                var responseDto = JsonSerializer.Deserialize(serializedResponseDto, responseDtoType, options);
                if (responseDto == null) { throw new Exception("Null output"); }

                return (ProxyCommanderResponseDto)responseDto;
            }
            catch (Exception ex)
            {
                Log.Error($"DeserializeResponseDto Error: {ex.Message}.");
                return null;
            }
        }

        private static ProxyCommanderMessageType GetResponseType(string serializedResponseDto)
        {
            try
            {
                using (var jsonDocument = JsonDocument.Parse(serializedResponseDto))
                {
                    var typeElement = jsonDocument.RootElement.GetProperty(ProxyCommanderResponseTypePropertyName);
                    // A missing Type property, a non-string value, or a name that is not an enum
                    // member all throw here, and DeserializeResponseDto then returns null.
                    if (!Enum.TryParse(typeElement.GetString(), out ProxyCommanderMessageType responseType)) { throw new Exception("Type conversion failed"); }

                    return responseType;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"GetResponseType Error: {ex.Message}.");
                throw new Exception("GetResponseType Failed");
            }
        }
    }
}
