/*
 * Turns request DTOs into JSON and back, choosing the concrete DTO class from the message type. To
 * serialize, it looks up the class from the DTO's own Type. To deserialize, it first parses the
 * JSON once to read its Type property, looks up the class, and then deserializes the whole text as
 * that class. The public methods log failures and return null, while the private type reader
 * throws.
 */
using Taldaro.Engage.ProxyCommander.Messaging.Helper;
using Taldaro.Engage.ProxyCommander.Messaging.MessageDto.Request;
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel;
using Serilog;
using System;
using System.Text.Json;

namespace Taldaro.Engage.ProxyCommander.Messaging.Serialization
{
    internal class RequestSerializer
    {
        /// <summary>
        /// This JSON property must hold the message type as a string so that deserialization can
        /// find the DTO class.
        /// </summary>
        private const string ProxyCommanderRequestTypePropertyName = "Type";

        public static string SerializeRequestDto(ProxyCommanderRequestDto requestDto)
        {
            try
            {
                if (requestDto == null) { throw new Exception("Null input"); }
                var requestDtoType = RequestTypeHelper.GetRequestDtoType(requestDto.Type);
                if (requestDtoType == null) { throw new Exception("Failed to obtain dto type"); }

                var options = new JsonSerializerOptions()
                { WriteIndented = true };

                // Passing the concrete type instead of the declared base type makes the serializer
                // write the subclass's properties, not only those of the base.
                var jsonString = JsonSerializer.Serialize(requestDto, requestDtoType, options);
                if (string.IsNullOrEmpty(jsonString) || jsonString == "null") { throw new Exception("Null output"); }

                return jsonString;
            }
            catch (Exception ex)
            {
                Log.Error($"SerializeRequestDto Error: {ex.Message}.");
                return null;
            }
        }

        public static ProxyCommanderRequestDto DeserializeRequestDto(string serializedRequestDto)
        {
            try
            {
                if (string.IsNullOrEmpty(serializedRequestDto) || serializedRequestDto == "null") { throw new Exception("Null input"); }

                // The type has to be read before full deserialization, because the base DTO type
                // alone cannot tell which subclass to build.
                var requestDtoType = RequestTypeHelper.GetRequestDtoType(GetRequestType(serializedRequestDto));
                if (requestDtoType == null) { throw new Exception("Failed to obtain dto type"); }

                var options = new JsonSerializerOptions()
                { WriteIndented = true };

                var requestDto = JsonSerializer.Deserialize(serializedRequestDto, requestDtoType, options);
                if (requestDto == null) { throw new Exception("Null output"); }

                return (ProxyCommanderRequestDto)requestDto;
            }
            catch (Exception ex)
            {
                Log.Error($"DeserializeRequestDto Error: {ex.Message}.");
                return null;
            }
        }

        private static ProxyCommanderMessageType GetRequestType(string serializedRequestDto)
        {
            try
            {
                using (var jsonDocument = JsonDocument.Parse(serializedRequestDto))
                {
                    var typeElement = jsonDocument.RootElement.GetProperty(ProxyCommanderRequestTypePropertyName);
                    // GetProperty is case-sensitive and throws when Type is missing, and GetString
                    // throws when Type is not a JSON string. For example, "HandShake" parses to
                    // HandShake, while a missing property ends in a null result from
                    // DeserializeRequestDto.
                    if (!Enum.TryParse(typeElement.GetString(), out ProxyCommanderMessageType requestType)) { throw new Exception("Type conversion failed"); }

                    return requestType;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"GetRequestType Error: {ex.Message}.");
                throw new Exception("GetRequestType Failed");
            }
        }
    }
}
