/*
 * Converts request models to their wire DTOs and back. ToDto and ToModel check for null, switch on
 * the message Type, cast to the matching concrete class and hand off to a ToDtoImpl or ToModelImpl
 * overload; any exception along the way is logged and turned into a null result. Version values
 * travel as strings and are parsed back with System.Version. Function-call requests need the main
 * runtime executor to be running, because the types used to serialize or deserialize the argument
 * array come from the reflected signature of the method found by its hash.
 */
using Taldaro.Engage.ProxyCommander.Messaging.MessageDto.Request;
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel.Request;
using Serilog;
using System;
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel;
using Taldaro.Engage.ProxyCommander.Messaging.ObjectArray;
using Taldaro.Engage.RuntimeExecution;
using System.Collections.Generic;

namespace Taldaro.Engage.ProxyCommander.Messaging.Conversion.Request
{
    internal class RequestConverter
    {
        /// <summary>
        /// Returns null rather than throwing on null input, an unknown Type or any exception from
        /// the overloads, so callers must null-check the result.
        /// </summary>
        public static ProxyCommanderRequestDto ToDto(ProxyCommanderRequest request)
        {
            try
            {
                if (request == null)
                {
                    throw new Exception("Null input");
                }

                // Each cast relies on Type matching the runtime class; a model whose Type names
                // another class throws InvalidCastException, which the catch below turns into
                // null.
                switch (request.Type)
                {
                    case ProxyCommanderMessageType.HandShake:
                        return ToDtoImpl((HandShakeRequest)request);
                    case ProxyCommanderMessageType.InitializeExecutor:
                        return ToDtoImpl((InitializeExecutorRequest)request);
                    case ProxyCommanderMessageType.InvokeFunction:
                        return ToDtoImpl((InvokeFunctionRequest)request);
                    case ProxyCommanderMessageType.VerifyInterfaceIntegrity:
                        return ToDtoImpl((VerifyInterfaceIntegrityRequest)request);
                    default:
                        throw new Exception("Unknown type");
                }
            }
            catch (Exception e)
            {
                // Only the message text is logged; the stack trace is not.
                Log.Error("RequestConverter: ToDto Error: {0}.", e.Message);
                return null;
            }
        }

        /// <summary>
        /// Same null-on-failure contract as ToDto, applied to incoming DTOs.
        /// </summary>
        public static ProxyCommanderRequest ToModel(ProxyCommanderRequestDto dto)
        {
            try
            {
                if (dto == null)
                {
                    throw new Exception("Null input");
                }

                // The DTO's own Type picks the class to cast to, so a DTO whose Type does not
                // match its class fails the cast and yields null.
                switch (dto.Type)
                {
                    case ProxyCommanderMessageType.HandShake:
                        return ToModelImpl((HandShakeRequestDto)dto);
                    case ProxyCommanderMessageType.InitializeExecutor:
                        return ToModelImpl((InitializeExecutorRequestDto)dto);
                    case ProxyCommanderMessageType.InvokeFunction:
                        return ToModelImpl((InvokeFunctionRequestDto)dto);
                    case ProxyCommanderMessageType.VerifyInterfaceIntegrity:
                        return ToModelImpl((VerifyInterfaceIntegrityRequestDto)dto);
                    default:
                        throw new Exception("Unknown type");
                }
            }
            catch (Exception e)
            {
                Log.Error("RequestConverter: ToModel Error: {0}.", e.Message);
                return null;
            }
        }

        /// <summary>
        /// ClientVersion is written with Version.ToString, so a model version 2.1 becomes "2.1" and
        /// parses back to the same two components in ToModelImpl; a null version throws here and
        /// ToDto returns null.
        /// </summary>
        private static HandShakeRequestDto ToDtoImpl(HandShakeRequest request)
        {
            return new HandShakeRequestDto
            {
                ClientId = request.ClientId,
                ClientVersion = request.ClientVersion.ToString()
            };
        }

        /// <summary>
        /// new Version throws on a null or malformed string; "2.1.0" becomes Version 2.1.0, while
        /// "2.x" fails and ToModel returns null.
        /// </summary>
        private static HandShakeRequest ToModelImpl(HandShakeRequestDto dto)
        {
            return new HandShakeRequest(dto.ClientId, new Version(dto.ClientVersion));
        }

        /// <summary>
        /// The initialize request carries nothing beyond its Type, so both directions just create
        /// an empty instance.
        /// </summary>
        private static InitializeExecutorRequestDto ToDtoImpl(InitializeExecutorRequest request)
        {
            return new InitializeExecutorRequestDto();
        }

        private static InitializeExecutorRequest ToModelImpl(InitializeExecutorRequestDto dto)
        {
            return new InitializeExecutorRequest();
        }

        /// <summary>
        /// Unlike the simple overloads, this one logs its specific reason and rethrows a generic
        /// exception, which ToDto then logs again and turns into null.
        /// </summary>
        private static InvokeFunctionRequestDto ToDtoImpl(InvokeFunctionRequest request)
        {
            try
            {
                // Conversion depends on the shared Main executor being started, since the method
                // lookup goes through it.
                var runtimeExecutor = RuntimeExecutorManager.Instance.Main;
                if (!runtimeExecutor.Running)
                {
                    throw new Exception("RuntimeExecutor not running");
                }

                // The hash is resolved to reflection metadata so the serializer knows each
                // parameter's declared type.
                var methodInfo = runtimeExecutor.FindMethod(request.MethodHash);
                if (methodInfo == null)
                {
                    throw new Exception("Method not found");
                }

                // Types are collected in declaration order, so Parameters must hold values in that
                // order; for a method (int, string) the serializer receives [typeof(int),
                // typeof(string)].
                var paramTypes = new List<Type>();
                foreach (var p in methodInfo.GetParameters()) { paramTypes.Add(p.ParameterType); }

                // A null result from the serializer is treated as failure.
                var serializedParameters =
                    ObjectArraySerializer.SerializeObjectArray(request.Parameters, paramTypes.ToArray());
                if (serializedParameters == null)
                {
                    throw new Exception("Serialization failed");
                }

                return new InvokeFunctionRequestDto()
                {
                    MethodHash = request.MethodHash,
                    SerializedParameters = serializedParameters
                };
            }
            catch (Exception e)
            {
                Log.Error("Conversion Error: {0}.", e.Message);
                throw new Exception("Conversion to InvokeFunctionRequestDto Failed");
            }
        }

        /// <summary>
        /// Both sides must resolve the hash to the same signature for the argument array to
        /// round-trip, since the types used here come from the same lookup as in ToDtoImpl.
        /// </summary>
        private static InvokeFunctionRequest ToModelImpl(InvokeFunctionRequestDto dto)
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

                var paramTypes = new List<Type>();
                foreach (var p in methodInfo.GetParameters()) { paramTypes.Add(p.ParameterType); }
                var parameters = ObjectArraySerializer.DeserializeObjectArray(dto.SerializedParameters, paramTypes.ToArray());
                // A null array means the payload could not be read; the InvokeFunctionRequest
                // constructor would refuse it as well.
                if (parameters == null)
                {
                    throw new Exception("Deserialization failed");
                }

                return new InvokeFunctionRequest
                (
                    dto.MethodHash,
                    parameters
                );
            }
            catch (Exception e)
            {
                Log.Error("Conversion Error: {0}.", e.Message);
                throw new Exception("Conversion to InvokeFunctionRequest Failed");
            }
        }

        /// <summary>
        /// InterfaceVersion goes out as text; id and signature are copied as they are.
        /// </summary>
        private static VerifyInterfaceIntegrityRequestDto ToDtoImpl(VerifyInterfaceIntegrityRequest request)
        {
            return new VerifyInterfaceIntegrityRequestDto
            {
                InterfaceId = request.InterfaceId,
                InterfaceVersion = request.InterfaceVersion.ToString(),
                InterfaceSignature = request.InterfaceSignature
            };
        }

        private static VerifyInterfaceIntegrityRequest ToModelImpl(VerifyInterfaceIntegrityRequestDto dto)
        {
            // The model constructor throws on an empty id or signature and new Version throws on a
            // bad version string, so a DTO with missing fields makes ToModel return null.
            return new VerifyInterfaceIntegrityRequest(dto.InterfaceId, new Version(dto.InterfaceVersion), dto.InterfaceSignature);
        }
    }
}
