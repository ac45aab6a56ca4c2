/*
 * Converts an array of values to one JSON text and back, using a parallel array of types to
 * serialize and deserialize each element. Each element becomes its own JSON string, and the list
 * of those strings is wrapped in a DTO and serialized again, so the outer JSON holds the inner
 * JSON as escaped strings. The public methods log failures and return null. The private
 * per-element helpers throw instead, and the public methods' catch blocks handle that.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Taldaro.Engage.ProxyCommander.Messaging.ObjectArray
{
    /// <summary>
    /// Wrapper whose list holds one JSON string per element, in the same order as the type array.
    /// </summary>
    internal class ObjectArrayDto
    {
        public List<string> SerializedObjects { get; set; }
    }

    internal class ObjectArraySerializer
    {
        public static string SerializeObjectArray(object[] objects, Type[] objectTypes)
        {
            try
            {
                ObjectArrayDto objectArrayDto = new ObjectArrayDto();
                // For objects [5, "a"] with types [int, string], the list becomes ["5", "\"a\""].
                objectArrayDto.SerializedObjects = new List<string>(SerializeObjects(objects, objectTypes));

                var options = new JsonSerializerOptions()
                { WriteIndented = true };

                var jsonString = JsonSerializer.Serialize(objectArrayDto, options);
                // The serializer writes the literal text null for a null value, so that text is
                // treated the same as an empty result.
                if (string.IsNullOrEmpty(jsonString) || jsonString == "null") { throw new Exception("Null output from serializing dto"); }

                return jsonString;
            }
            catch (Exception ex)
            {
                Log.Error($"SerializeObjectArray Error: {ex.Message}.");
                return null;
            }
        }

        private static string[] SerializeObjects(object[] objects, Type[] objectTypes)
        {
            try
            {
                // Objects and types must pair up one to one; a null array or a length mismatch
                // throws, and the caller reports it as a null result.
                if (objects == null || objectTypes == null || objects.Length != objectTypes.Length) { throw new Exception("Invalid parameters"); }
                if (objects.Length == 0) { return new string[0]; }

                var serializedObjects = new List<string>();

                var options = new JsonSerializerOptions()
                { WriteIndented = true };

                for (var index = 0; index < objects.Length; index++)
                {
                    // The given type, rather than the object's runtime type, decides the JSON
                    // shape, so the reading side must pass the same type list to get the values
                    // back.
                    var jsonString = JsonSerializer.Serialize(objects[index], objectTypes[index], options);
                    serializedObjects.Add(jsonString);
                }

                return serializedObjects.ToArray();
            }
            catch (Exception ex)
            {
                Log.Warning($"SerializeObjects Error: {ex.Message}.");
                throw new Exception("SerializeObjects Failed");
            }
        }

        public static object[] DeserializeObjectArray(string serializedObjectArray, Type[] objectTypes)
        {
            try
            {
                // The literal null is rejected up front because deserializing it would yield a
                // null DTO.
                if (string.IsNullOrEmpty(serializedObjectArray) || serializedObjectArray == "null") { throw new Exception("Null input"); }

                var options = new JsonSerializerOptions()
                { WriteIndented = true };

                var objectArrayDto = JsonSerializer.Deserialize<ObjectArrayDto>(serializedObjectArray, options);
                if (objectArrayDto == null) { throw new Exception("Null output from deserializing dto"); }

                // A JSON object without SerializedObjects leaves the list null, so ToArray throws
                // and the method returns null; a count that differs from objectTypes also ends in
                // null.
                return DeserializeObjects(objectArrayDto.SerializedObjects.ToArray(), objectTypes);
            }
            catch (Exception ex)
            {
                Log.Error($"DeserializeObjectArray Error: {ex.Message}.");
                return null;
            }
        }

        private static object[] DeserializeObjects(string[] serializedObjects, Type[] objectTypes)
        {
            try
            {
                if (serializedObjects == null || objectTypes == null || serializedObjects.Length != objectTypes.Length) { throw new Exception("Invalid parameters"); }
                if (serializedObjects.Length == 0) { return new object[0]; }

                var objects = new List<object>();

                var options = new JsonSerializerOptions()
                { WriteIndented = true };

                for (var index = 0; index < serializedObjects.Length; index++)
                {
                    // Each string is read back as its paired type, so an element of a reference
                    // type that was written as null comes back as null.
                    var obj = JsonSerializer.Deserialize(serializedObjects[index], objectTypes[index], options);
                    objects.Add(obj);
                }

                return objects.ToArray();
            }
            catch (Exception ex)
            {
                // The original message is logged here because the rethrown exception carries only
                // a generic one.
                Log.Warning($"DeserializeObjects Error: {ex.Message}.");
                throw new Exception("DeserializeObjects Failed");
            }
        }
    }
}
