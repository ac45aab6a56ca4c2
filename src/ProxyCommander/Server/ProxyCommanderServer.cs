/*
 * Server side of the request protocol: it attaches a handler to a request receiver, dispatches
 * each incoming request model by its type, and builds the matching response. Start stores the
 * receiver, installs the handler, marks the server running, and tries to start the shared main
 * runtime executor; Stop reverses this. Every request that needs the executor first tries again to
 * start it, so a failed start during Start can still succeed later. A failure, an unknown type, or
 * a request arriving while stopped yields a null response.
 */
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel;
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel.Request;
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel.Response;
using Taldaro.Engage.RuntimeExecution;
using Taldaro.Engage.RuntimeExecution.Config;
using Taldaro.Engage.RuntimeExecution.Core;
using Serilog;
using System;

namespace Taldaro.Engage.ProxyCommander.Server
{
    internal partial class ProxyCommanderServer
    {
        /// <summary>
        /// Identifier and version sent back in every handshake response.
        /// </summary>
        private readonly string ServerId = "EngageProxyCommanderServer";

        private readonly Version ServerVersion = new Version("1.0");

        /// <summary>
        /// A handshake succeeds only when the client's id equals this string exactly; the client
        /// version is logged but never compared.
        /// </summary>
        private readonly string SupportedClientId = "EngageProxyCommanderClient";

        public ProxyCommanderServer()
        {
            Running = false;
            requestReceiver = null;
        }

        public bool Running { get; private set; }

        public bool Start(RequestReceiver requestReceiver)
        {
            // A second Start call reports success without doing anything, so the first receiver
            // stays attached and the new one is ignored.
            if (Running) { return true; }

            if (requestReceiver == null)
            {
                Log.Error($"ProxyCommanderServer: Start: Invalid request receiver.");
                return false;
            }

            // The field is set before subscribing because SubscribeRequestReceiveEvent reads it
            // rather than taking a parameter.
            this.requestReceiver = requestReceiver;
            SubscribeRequestReceiveEvent();

            Running = true;

            Log.Information($"ProxyCommanderServer: Started. ServerId = {ServerId}, ServerVersion = {ServerVersion.ToString()}.");

            // The result is ignored: the server runs even if the executor fails to start, and each
            // request that needs the executor retries the start.
            TryInitRuntimeExecutor();

            return true;
        }

        /// <summary>
        /// Stop can be called in any state; called before Start, the receiver is null, so
        /// unsubscribing only logs an error.
        /// </summary>
        public void Stop()
        {
            Log.Information($"ProxyCommanderServer: Stopped.");
            // Running is set to false first so that ProcessRequest rejects any call that still
            // comes in through the callback.
            Running = false;
            UnsubscribeRequestReceiveEvent();
            requestReceiver = null;
        }
    }

    internal partial class ProxyCommanderServer
    {
        private RequestReceiver requestReceiver;

        /// <summary>
        /// The executor is fetched through the manager on every access, so each request uses
        /// whatever instance is currently the main executor.
        /// </summary>
        private RuntimeExecutor MainRuntimeExecutor => RuntimeExecutorManager.Instance.Main;

        private bool TryInitRuntimeExecutor()
        {
            // If the executor is already running there is nothing to do; otherwise it is started
            // with the default configuration and the outcome is returned.
            if (MainRuntimeExecutor.Running) { return true; }

            Log.Information($"ProxyCommanderServer: RuntimeExecutor not running. Try starting now.");

            var initialized = MainRuntimeExecutor.Start(new EngageWinOsApiDefaultConfig());
            if (initialized)
            {
                Log.Information($"ProxyCommanderServer: Start RuntimeExecutor Success.");
                return initialized;
            }
            else
            {
                Log.Warning($"ProxyCommanderServer: Start RuntimeExecutor Failed.");
                return initialized;
            }
        }

        private void SubscribeRequestReceiveEvent()
        {
            if (requestReceiver == null)
            {
                Log.Error($"ProxyCommanderServer: Invalid request receiver.");
                return;
            }

            // Assigning the property replaces any handler the receiver held before, so one
            // receiver serves one server at a time.
            requestReceiver.RequestReceivedCallback = new RequestReceivedCallback(ProcessRequest);
        }

        private void UnsubscribeRequestReceiveEvent()
        {
            if (requestReceiver == null)
            {
                Log.Error($"ProxyCommanderServer: Invalid request receiver.");
                return;
            }

            requestReceiver.RequestReceivedCallback = null;
        }

        private ProxyCommanderResponse ProcessRequest(ProxyCommanderRequest receivedRequest)
        {
            // A request that arrives while the server is stopped gets null, which the receiver's
            // PackResponse call turns into a null packet.
            if (!Running)
            {
                Log.Warning($"ProxyCommanderServer: ProcessRequest: Server Not running.");
                return null;
            }

            if (receivedRequest == null)
            {
                Log.Warning($"ProxyCommanderServer: Invalid request.");
                return null;
            }

            var requestType = receivedRequest.Type;
            try
            {
                Log.Information($"ProxyCommanderServer: Process request: {requestType.ToString()}.");

                // Each handler casts the request to its concrete class, so a request whose Type
                // does not match its class throws InvalidCastException, which is caught below and
                // yields a null response.
                switch (requestType)
                {
                    case ProxyCommanderMessageType.HandShake:
                        return ProcessHandShakeRequest(receivedRequest);
                    case ProxyCommanderMessageType.VerifyInterfaceIntegrity:
                        return ProcessVerifyInterfaceIntegrityRequest(receivedRequest);
                    case ProxyCommanderMessageType.InitializeExecutor:
                        return ProcessInitializeExecutorRequest(receivedRequest);
                    case ProxyCommanderMessageType.InvokeFunction:
                        return ProcessInvokeFunctionRequest(receivedRequest);
                    // An unknown type gets null rather than a Failed response, so the receiver
                    // returns no packet for it.
                    default:
                        Log.Warning($"ProxyCommanderServer: Unhandled request type: {requestType.ToString()}.");
                        return null;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"ProxyCommanderServer: Process {requestType.ToString()} Request: Exception: {ex.Message}.");
                return null;
            }
        }
    }

    internal partial class ProxyCommanderServer
    {
        private ProxyCommanderResponse ProcessHandShakeRequest(ProxyCommanderRequest receivedRequest)
        {
            HandShakeRequest request = (HandShakeRequest)receivedRequest;
            Log.Information($"ProxyCommanderServer: HandShake Request: ClientId = {request.ClientId}, ClientVersion = {request.ClientVersion.ToString()}.");

            var isSuccess = true;

            if (request.ClientId != SupportedClientId)
            {
                isSuccess = false;
            }

            var status = isSuccess ? ProxyCommanderResponseStatus.Success : ProxyCommanderResponseStatus.Failed;
            Log.Information($"ProxyCommanderServer: HandShake: {status.ToString()}.");

            // Cannot set version to "1" because it has no major and minor version.
            // https://stackoverflow.com/questions/28283753/converting-string-to-version
            return new HandShakeResponse(status, ServerId, ServerVersion);
        }

        private ProxyCommanderResponse ProcessVerifyInterfaceIntegrityRequest(ProxyCommanderRequest receivedRequest)
        {
            VerifyInterfaceIntegrityRequest request = (VerifyInterfaceIntegrityRequest)receivedRequest;
            // The signature is kept out of the log; only the id and version are written.
            Log.Information($"ProxyCommanderServer: VerifyInterfaceIntegrity Request: InterfaceId = {request.InterfaceId}, InterfaceVersion = {request.InterfaceVersion.ToString()}, InterfaceSignature = {"(*)"}.");

            ProxyCommanderResponseStatus status;
            // Status mapping: if the executor cannot start the status is InternalError, a false
            // verification gives Failed, and a true one gives Success.
            if (TryInitRuntimeExecutor())
            {
                status = MainRuntimeExecutor.InterfaceWrapper.VerifyIntegrity(request.InterfaceId, request.InterfaceVersion, request.InterfaceSignature) ?
                    ProxyCommanderResponseStatus.Success : ProxyCommanderResponseStatus.Failed;
            }
            else
            {
                status = ProxyCommanderResponseStatus.InternalError;
            }

            Log.Information($"ProxyCommanderServer: VerifyInterfaceIntegrity: {status.ToString()}.");
            return new VerifyInterfaceIntegrityResponse(status);
        }

        private ProxyCommanderResponse ProcessInitializeExecutorRequest(ProxyCommanderRequest receivedRequest)
        {
            Log.Information($"ProxyCommanderServer: InitializeExecutor Request.");

            string implementationId = null;
            Version implementationVersion = null;

            // Unlike the other handlers, a failed start here reports Failed rather than
            // InternalError, together with a null id and version.
            var initialized = TryInitRuntimeExecutor();
            if (initialized)
            {
                implementationId = MainRuntimeExecutor.ImplementationWrapper.ImplementationId;
                implementationVersion = MainRuntimeExecutor.ImplementationWrapper.ImplementationVersion;
            }

            var status = initialized ? ProxyCommanderResponseStatus.Success : ProxyCommanderResponseStatus.Failed;
            Log.Information($"ProxyCommanderServer: InitializeExecutor: {status.ToString()}.");
            return new InitializeExecutorResponse(status, implementationId, implementationVersion);
        }

        private ProxyCommanderResponse ProcessInvokeFunctionRequest(ProxyCommanderRequest receivedRequest)
        {
            InvokeFunctionRequest request = (InvokeFunctionRequest)receivedRequest;
            Log.Information($"ProxyCommanderServer: InvokeFunction Request: MethodHash = {request.MethodHash}, ParametersLength = {request.Parameters.Length}.");

            ProxyCommanderResponseStatus status;

            object returnValue = null;
            // returnValue stays null when the executor cannot start, and it is still sent as the
            // single array element that InvokeFunctionResponse requires.
            if (TryInitRuntimeExecutor())
            {
                // InvokeMethod reports success as a bool and returns the method's result through
                // the out parameter.
                status = MainRuntimeExecutor.InvokeMethod(request.MethodHash, request.Parameters, out returnValue) ?
                    ProxyCommanderResponseStatus.Success : ProxyCommanderResponseStatus.Failed;
            }
            else
            {
                status = ProxyCommanderResponseStatus.InternalError;
            }

            Log.Information($"ProxyCommanderServer: InvokeFunction: {status.ToString()}.");
            return new InvokeFunctionResponse(status, request.MethodHash, new object[] { returnValue });
        }
    }
}
