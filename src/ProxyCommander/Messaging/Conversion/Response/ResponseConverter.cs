/*
 * Converts response models to wire DTOs and back with the same pattern as the request side: null
 * check, switch on Type, cast to the concrete class, per-type ToDtoImpl or ToModelImpl overload,
 * and a catch that logs and returns null. Every response DTO carries Status, and version fields
 * are written with Version.ToString and parsed with new Version. Function results are serialized
 * against the invoked method's return type, found by hash through the running main executor, with
 * void treated as object.
 */
using Taldaro.Engage.ProxyCommander.Messaging.MessageDto.Response;
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel.Response;
using Serilog;
using System;
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel;
using Taldaro.Engage.ProxyCommander.Messaging.ObjectArray;
using Taldaro.Engage.RuntimeExecution;
using System.Collections.Generic;

namespace Taldaro.Engage.ProxyCommander.Messaging.Conversion.Response
{
    internal class ResponseConverter
    {
        /// <summary>
        /// Any failure, including the exceptions rethrown by the InvokeFunction overload, ends as a
        /// logged error and a null result.
        /// </summary>
        public static ProxyCommanderResponseDto ToDto(ProxyCommanderResponse response)
        {
            try
            {
                if (response == null)
                {
                    throw new Exception("Null input");
                }

                // A response whose Type does not match its runtime class fails the cast and yields
                // null.
                switch (response.Type)
                {
                    case ProxyCommanderMessageType.HandShake:
                        return ToDtoImpl((HandShakeResponse)response);
                    case ProxyCommanderMessageType.InitializeExecutor:
                        return ToDtoImpl((InitializeExecutorResponse)response);
                    case ProxyCommanderMessageType.InvokeFunction:
                        return ToDtoImpl((InvokeFunctionResponse)response);
                    case ProxyCommanderMessageType.VerifyInterfaceIntegrity:
                        return ToDtoImpl((VerifyInterfaceIntegrityResponse)response);
                    default:
                        throw new Exception("Unknown type");
                }
            }
            catch (Exception e)
            {
                Log.Error("ResponseConverter: ToDto Error: {0}.", e.Message);
                return null;
            }
        }

        /// <summary>
        /// Mirrors ToDto for incoming DTOs, returning null on null input, unknown Type or any
        /// conversion error.
        /// </summary>
        public static ProxyCommanderResponse ToModel(ProxyCommanderResponseDto dto)
        {
            try
            {
                if (dto == null)
                {
                    throw new Exception("Null input");
                }

                switch (dto.Type)
                {
                    case ProxyCommanderMessageType.HandShake:
                        return ToModelImpl((HandShakeResponseDto)dto);
                    case ProxyCommanderMessageType.InitializeExecutor:
                        return ToModelImpl((InitializeExecutorResponseDto)dto);
                    case ProxyCommanderMessageType.InvokeFunction:
                        return ToModelImpl((InvokeFunctionResponseDto)dto);
                    case ProxyCommanderMessageType.VerifyInterfaceIntegrity:
                        return ToModelImpl((VerifyInterfaceIntegrityResponseDto)dto);
                    default:
                        throw new Exception("Unknown type");
                }
            }
            catch (Exception e)
            {
                Log.Error("ResponseConverter: ToModel Error: {0}.", e.Message);
                return null;
            }
        }


        /// <summary>
        /// Status is copied as is; ServerVersion becomes text, so Version 3.0 is sent as "3.0".
        /// </summary>
        private static HandShakeResponseDto ToDtoImpl(HandShakeResponse response)
        {
            return new HandShakeResponseDto
            {
                Status = response.Status,
                ServerId = response.ServerId,
                ServerVersion = response.ServerVersion.ToString()
            };
        }

        /// <summary>
        /// A missing or malformed ServerVersion makes new Version throw, so ToModel returns null.
        /// </summary>
        private static HandShakeResponse ToModelImpl(HandShakeResponseDto dto)
        {
            return new HandShakeResponse(dto.Status, dto.ServerId, new Version(dto.ServerVersion));
        }

        /// <summary>
        /// A null ImplementationVersion throws on ToString, and ToDto returns null.
        /// </summary>
        private static InitializeExecutorResponseDto ToDtoImpl(InitializeExecutorResponse response)
        {
            return new InitializeExecutorResponseDto
            {
                Status = response.Status,
                ImplementationId = response.ImplementationId,
                ImplementationVersion = response.ImplementationVersion.ToString(),
            };
        }

        /// <summary>
        /// ImplementationVersion must parse as a System.Version, for example "1.4.2"; anything else
        /// throws and ToModel yields null.
        /// </summary>
        private static InitializeExecutorResponse ToModelImpl(InitializeExecutorResponseDto dto)
        {
            return new InitializeExecutorResponse(dto.Status, dto.ImplementationId, new Version(dto.ImplementationVersion));
        }

        /// <summary>
        /// Logs the specific reason, then rethrows a generic exception that ToDto catches and turns
        /// into null.
        /// </summary>
        private static InvokeFunctionResponseDto ToDtoImpl(InvokeFunctionResponse response)
        {
            try
            {
                // The method lookup needs the shared Main executor to be running.
                var runtimeExecutor = RuntimeExecutorManager.Instance.Main;
                if (!runtimeExecutor.Running)
                {
                    throw new Exception("RuntimeExecutor not running");
                }

                var methodInfo = runtimeExecutor.FindMethod(response.MethodHash);
                if (methodInfo == null)
                {
                    throw new Exception("Method not found");
                }

                // The list always holds exactly one type, the method's return type, so
                // ReturnValues is serialized as a one-slot array.
                var returnTypes = new List<Type>();
                var retType = methodInfo.ReturnType;
                // A void method has no value type to serialize against, so object stands in,
                // giving a list of [typeof(object)] rather than an empty one.
                if (retType == typeof(void))
                {
                    retType = typeof(object);
                }
                returnTypes.Add(retType);

                // A null result is treated as a serialization failure.
                var serializedReturnValues =
                    ObjectArraySerializer.SerializeObjectArray(response.ReturnValues, returnTypes.ToArray());
                if (serializedReturnValues == null)
                {
                    throw new Exception("Serialization failed");
                }

                return new InvokeFunctionResponseDto()
                {
                    Status = response.Status,
                    MethodHash = response.MethodHash,
                    SerializedReturnValues = serializedReturnValues
                };
            }
            catch (Exception e)
            {
                Log.Error("Conversion Error: {0}.", e.Message);
                throw new Exception("Conversion to InvokeFunctionResponseDto Failed");
            }
        }

        /// <summary>
        /// The type list is built exactly as in ToDtoImpl, so both sides must resolve the hash to
        /// the same return type for the values to round-trip.
        /// </summary>
        private static InvokeFunctionResponse ToModelImpl(InvokeFunctionResponseDto dto)
        {
            try
            {
                var runtimeExecutor = RuntimeExecutorManager.Instance.Main;
                if (!runtimeExecutor.Running)
                {
                    throw new Exception("RuntimeExecutor not running");
                }

                var methodInfo = runtimeExecutor.FindMethod(dto.MethodHash);
                if (methodInfo == null)
                {
                    throw new Exception("Method not found");
                }

                var returnTypes = new List<Type>();
                var retType = methodInfo.ReturnType;
                if (retType == typeof(void))
                {
                    retType = typeof(object);
                }
                returnTypes.Add(retType);

                // For a method returning int this reads the payload against [typeof(int)]; a null
                // result means the payload could not be read.
                var returnValues = ObjectArraySerializer.DeserializeObjectArray(dto.SerializedReturnValues, returnTypes.ToArray());
                if (returnValues == null)
                {
                    throw new Exception("Deserialization failed");
                }

                return new InvokeFunctionResponse
                (
                    dto.Status,
                    dto.MethodHash,
                    returnValues
                );
            }
            catch (Exception e)
            {
                Log.Error("Conversion Error: {0}.", e.Message);
                throw new Exception("Conversion to InvokeFunctionResponse Failed");
            }
        }

        /// <summary>
        /// The integrity reply carries only Status.
        /// </summary>
        private static VerifyInterfaceIntegrityResponseDto ToDtoImpl(VerifyInterfaceIntegrityResponse response)
        {
            return new VerifyInterfaceIntegrityResponseDto
            {
                Status = response.Status
            };
        }

        /// <summary>
        /// Status is passed to the model constructor unchanged.
        /// </summary>
        private static VerifyInterfaceIntegrityResponse ToModelImpl(VerifyInterfaceIntegrityResponseDto dto)
        {
            return new VerifyInterfaceIntegrityResponse
            (
                dto.Status
            );
        }
    }
}
