using Serilog;
using System;
using System.Timers;
using System.Threading.Tasks;
using Taldaro.Engage.RuntimeExecution;
using Taldaro.Engage.RuntimeExecution.Core;
using Taldaro.Engage.RuntimeExecution.Config;
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel.Request;
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel.Response;
using Taldaro.Engage.ProxyCommander.Messaging.MessageModel;

namespace Taldaro.Engage.ProxyCommander.Client
{
    /// <summary>
    /// Client that makes requests to ProxyCommanderServer. Intended to function within Engage core process
    /// </summary>
    internal class ProxyCommanderClient
    {
        //ClientIds can be arbitrary as the only intent is to differentiate between connected clients
        private readonly string ClientId = "EngageProxyCommanderClient";
        //Client doesn't implement version handshaking so any arbitrary version number can be used
        private readonly Version ClientVersion = new Version("1.0");

        /// <summary>
        /// Encapsulated underlying IPC layer in sending requests to server
        /// </summary>
        private RequestSender requestSender;

        /// <summary>
        /// Indicates whether this client is currently connected to the server or not. Changes get propagated to OnConnectivityChanged event
        /// </summary>
        private bool connectivity;

        /// <summary>
        /// Timer that is responsible for checking connectivity to server periodically
        /// </summary>
        private Timer connectivityCheckTimer;

        /// <summary>
        /// The timer is built once here and reused across Start/Stop cycles; it stays disabled
        /// until Start.
        /// </summary>
        public ProxyCommanderClient()
        {
            Running = false;
            requestSender = null;
            InitConnectivityCheckTimer();
        }

        /// <summary>
        /// Indicates whether this client has been started
        /// </summary>
        public bool Running { get; private set; }

        /// <summary>
        /// Start this client. Client must be started before it can send requests
        /// </summary>
        /// <param name="requestSender">Request sender to use for sending request to ProxyCommanderServer</param>
        /// <returns>True: Client start ok. False: Otherwise</returns>
        public bool Start(RequestSender requestSender)
        {
            // Start is idempotent: a second call keeps the existing sender and does not restart
            // the timer.
            if (Running)
            {
                //If already running then don't need to start again
                return true;
            }

            // Rejecting a null sender keeps Running false, so SendRequestAsync never dereferences
            // a null sender.
            if (requestSender == null)
            {
                Log.Error($"{nameof(ProxyCommanderClient)}: {nameof(Start)}: Invalid request sender.");
                return false;
            }

            // The sender must be set before Running turns true, because the timer check below
            // sends a handshake at once.
            this.requestSender = requestSender;
            Running = true;

            Log.Information($"{nameof(ProxyCommanderClient)}: Started. ClientId = {ClientId}, ClientVersion = {ClientVersion.ToString()}.");

            //Try init runtime executor as it's needed when using InitializeForInvokeFunction()
            TryInitRuntimeExecutor();

            //Start connectivity check timer to periodically check connectivity with server
            StartConnectivityCheckTimer();

            return true;
        }

        /// <summary>
        /// Stop this client
        /// </summary>
        public void Stop()
        {
            Log.Information($"{nameof(ProxyCommanderClient)}: Stopped.");
            StopConnectivityCheckTimer();
            Running = false;
            requestSender = null;
        }

        /// <summary>
        /// Main RuntimeExecutor instance
        /// </summary>
        private RuntimeExecutor MainRuntimeExecutor => RuntimeExecutorManager.Instance.Main;

        /// <summary>
        /// Start main RuntimeExecutor instance if it's not running
        /// </summary>
        /// <returns>true: MainRuntimeExecutor running. false: Otherwise</returns>
        private bool TryInitRuntimeExecutor()
        {
            if (MainRuntimeExecutor.Running)
            {
                //Already running
                return true;
            }

            Log.Information($"{nameof(ProxyCommanderClient)}: RuntimeExecutor not running. Try starting now.");
            // AutoStart false starts the executor only far enough to expose interface information;
            // it does not process InvokeFunction calls in this process.
            var runtimeExecutorStartSuccess = MainRuntimeExecutor.Start(new EngageWinOsApiDefaultConfig()
            {
                // Don't auto start RuntimeExecutor instance as we don't want MainRuntimeExecutor (running in Client context) to run
                // HandleRequest() and process any InvokeFunction() calls
                AutoStart = false
            });

            // Both branches return the same flag; only the log level differs.
            if (runtimeExecutorStartSuccess)
            {
                Log.Information($"{nameof(ProxyCommanderClient)}: Start RuntimeExecutor Success.");
                return runtimeExecutorStartSuccess;
            }
            else
            {
                Log.Warning($"{nameof(ProxyCommanderClient)}: Start RuntimeExecutor Failed.");
                return runtimeExecutorStartSuccess;
            }
        }

        /// <summary>
        /// Initialize for InvokeFunction(). Must be called before calling any potential InvokeFunction() calls
        /// Note: This is a more involved version of Initialize() that checks several additional communication info
        /// required for transparent remote function calling.
        /// </summary>
        /// <returns>Async task to do the actual work</returns>
        public async Task<bool> InitializeForInvokeFunction()
        {
            Log.Information($"{nameof(ProxyCommanderClient)}: Initialize for InvokeFunction.");
            // Every step below needs a sender, so nothing is attempted while stopped.
            if (! Running)
            {
                Log.Warning($"{nameof(ProxyCommanderClient)}: Initialize for InvokeFunction: Client not running.");
                return false;
            }

            //Check if we can communicate to server
            if (! ((await SendHandShakeRequest()) is HandShakeResponse handShakeResponse
                && handShakeResponse.Status == ProxyCommanderResponseStatus.Success))
            {
                Log.Warning($"{nameof(ProxyCommanderClient)}: Initialize for InvokeFunction: HandShake failed.");
                return false;
            }

            //Start runtime executor
            if (!TryInitRuntimeExecutor())
            {
                Log.Warning($"{nameof(ProxyCommanderClient)}: Initialize for InvokeFunction: Failed to obtain interface information.");
                return false;
            }

            //Check if this client has same interface as server
            if (!((await SendVerifyInterfaceIntegrityRequest(
                    MainRuntimeExecutor.InterfaceWrapper.InterfaceId,
                    MainRuntimeExecutor.InterfaceWrapper.InterfaceVersion,
                    MainRuntimeExecutor.InterfaceWrapper.GetInterfaceSignature()
                )) is VerifyInterfaceIntegrityResponse verifyInterfaceIntegrityResponse
                && verifyInterfaceIntegrityResponse.Status == ProxyCommanderResponseStatus.Success))
            {
                Log.Warning($"{nameof(ProxyCommanderClient)}: Initialize for InvokeFunction: VerifyInterfaceIntegrity failed.");
                return false;
            }

            //Initialize remote function calling on server
            if (!((await SendInitializeExecutorRequest()) is InitializeExecutorResponse initializeExecutorResponse
                && initializeExecutorResponse.Status == ProxyCommanderResponseStatus.Success))
            {
                Log.Warning($"{nameof(ProxyCommanderClient)}: Initialize for InvokeFunction: InitializeExecutor failed.");
                return false;
            }

            Log.Information($"{nameof(ProxyCommanderClient)}: Initialize for InvokeFunction: Success.");
            return true;
        }

        //----------------------------------------------------------------------------------------------------------

        private async Task<ProxyCommanderResponse> SendRequestAsync(ProxyCommanderRequest request)
        {
            // Throws rather than returning null so the Send*Request wrappers log it and return
            // null uniformly.
            if (!Running)
            {
                throw new Exception($"Client not running");
            }    
            
            Log.Information($"{nameof(ProxyCommanderClient)}: Send Request: {request.Type.ToString()}.");

            // The sender swallows its own errors and returns null, which is turned into an
            // exception below.
            var response = (await requestSender.SendRequestAsync(request));
            
            if (response == null)
            {
                throw new Exception($"Null response");
            }

            return response;
        }

        //----------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Send hand shake request to server
        /// </summary>
        /// <returns>Handshake response or null if failed</returns>
        public async Task<HandShakeResponse> SendHandShakeRequest()
        {
            // Every failure, including a cast to the wrong response type, is logged and reported
            // as null; callers never see an exception.
            try
            {
                HandShakeRequest request = new HandShakeRequest(ClientId, ClientVersion);
                // The cast throws InvalidCastException if the server answers with a different
                // response type; it is caught below.
                HandShakeResponse response = (HandShakeResponse)(await SendRequestAsync(request));

                Log.Information($"{nameof(ProxyCommanderClient)}: HandShake Response: {response.Status.ToString()}. ServerId = {response.ServerId}, ServerVersion = {response.ServerVersion.ToString()}.");
                return response;
            }
            catch(Exception e)
            {
                Log.Error($"{nameof(ProxyCommanderClient)}: Send HandShake Request Error: {e.Message}.");
                return null;
            }
        }

        /// <summary>
        /// Send verify interface integrity request to server
        /// </summary>
        /// <param name="interfaceId">Interface id</param>
        /// <param name="interfaceVersion">Interface version</param>
        /// <param name="interfaceSignature">Interface method signature</param>
        /// <returns>Verify interface integrity response or null if failed</returns>
        public async Task<VerifyInterfaceIntegrityResponse> SendVerifyInterfaceIntegrityRequest(string interfaceId, Version interfaceVersion, string interfaceSignature)
        {
            try
            {
                VerifyInterfaceIntegrityRequest request = new VerifyInterfaceIntegrityRequest(interfaceId, interfaceVersion, interfaceSignature);
                VerifyInterfaceIntegrityResponse response = (VerifyInterfaceIntegrityResponse)(await SendRequestAsync(request));

                Log.Information($"{nameof(ProxyCommanderClient)}: VerifyInterfaceIntegrity Response: {response.Status.ToString()}.");
                return response;
            }
            catch (Exception e)
            {
                Log.Error($"{nameof(ProxyCommanderClient)}: Send VerifyInterfaceIntegrity Request Error: {e.Message}.");
                return null;
            }
        }

        /// <summary>
        /// Send initialize executor request to server
        /// </summary>
        /// <returns>Initialize executor response or null if failed</returns>
        public async Task<InitializeExecutorResponse> SendInitializeExecutorRequest()
        {
            try
            {
                InitializeExecutorRequest request = new InitializeExecutorRequest();
                InitializeExecutorResponse response = (InitializeExecutorResponse)(await SendRequestAsync(request));

                Log.Information($"{nameof(ProxyCommanderClient)}: InitializeExecutor Response: {response.Status.ToString()}. ImplementationId = {response.ImplementationId}, ImplementationVersion = {response.ImplementationVersion.ToString()}.");
                return response;
            }
            catch (Exception e)
            {
                Log.Error($"{nameof(ProxyCommanderClient)}: Send InitializeExecutor Request Error: {e.Message}.");
                return null;
            }
        }

        /// <summary>
        /// Send invoke function request to server
        /// </summary>
        /// <returns>Invoke function response or null if failed</returns>
        public async Task<InvokeFunctionResponse> SendInvokeFunctionRequest(string methodHash, object[] parameters)
        {
            try
            {
                InvokeFunctionRequest request = new InvokeFunctionRequest(methodHash, parameters);
                InvokeFunctionResponse response = (InvokeFunctionResponse)(await SendRequestAsync(request));

                Log.Information($"{nameof(ProxyCommanderClient)}: InvokeFunction Response: {response.Status.ToString()}.");
                return response;
            }
            catch (Exception e)
            {
                Log.Error($"{nameof(ProxyCommanderClient)}: Send InvokeFunction Request Error: {e.Message}.");
                return null;
            }
        }

        //----------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Check connectivity status
        /// </summary>
        /// <param name="timeout">Connectivity check timeout</param>
        /// <returns>True: Can successfully communicate with server. False: Otherwise</returns>
        public async Task<bool> CheckConnectivity(int timeout = 1000)
        {
            // A stopped client reports no connectivity without sending anything.
            if (!Running)
            {
                Log.Warning($"{nameof(ProxyCommanderClient)}: CheckConnectivity: Client not running.");
                return false;
            }

            return await CheckConnectivityImpl(timeout);
        }
        async Task<bool> CheckConnectivityImpl(int timeout = 1000)
        {
            // The handshake is not cancelled on timeout; it keeps running in the background and
            // its result is discarded.
            var taskHandShake = SendHandShakeRequest();
            var taskDelay = Task.Delay(timeout);

            // With the default 1000 ms, a handshake answering after one second counts as
            // disconnected even if it later succeeds.
            var completedTask = await Task.WhenAny(taskHandShake, taskDelay);

            if (completedTask == taskHandShake)
            {
                // Result does not block here because the task has already completed; a null
                // response fails the check.
                if (taskHandShake.Result?.Status == ProxyCommanderResponseStatus.Success)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Indicates whether this client is currently connected to server or not
        /// </summary>
        public bool Connectivity
        {
            get
            {
                return connectivity;
            }
            private set
            {
                // The event fires only on a real change, so repeated checks with the same result
                // stay silent.
                var previousStatus = connectivity;
                connectivity = value;

                if (previousStatus != value)
                {
                    InvokeConnectivityChangedEvent(value);
                }
            }
        }

        /// <summary>
        /// Event triggered when ProxyCommander connectivity status changes
        /// </summary>
        public event ConnectivityChangedEventHandler OnConnectivityChanged;

        private void InvokeConnectivityChangedEvent(bool connectivity)
        {
            Log.Information($"{nameof(ProxyCommanderClient)}: ConnectivityChanged: {(connectivity ? "Connected" : "Disconnected")}.");
            // A faulty subscriber must not break the timer chain, so handler exceptions are logged
            // and dropped.
            try
            {
                OnConnectivityChanged?.Invoke(connectivity);
            }
            catch (Exception e)
            {
                Log.Error($"{nameof(ProxyCommanderClient)}: OnConnectivityChanged: Exception: {e.Message}.");
            }
        }

        //----------------------------------------------------------------------------------------------------------

        static class ConnectivityCheckInterval
        {
            /// <summary>
            /// 900000 ms is 15 minutes between checks while connected; 3000 ms is 3 seconds while
            /// disconnected, to reconnect quickly.
            /// </summary>
            public static int Connected = 900000;        //15 mins
            public static int NotConnected = 3000;       //3 secs
        }

        private void InitConnectivityCheckTimer()
        {
            //Init timer as stopped
            connectivityCheckTimer = new Timer();
            connectivityCheckTimer.Elapsed += ConnectivityCheckTimerEvent;
            // AutoReset is off so a slow check never overlaps the next one; each tick re-arms the
            // timer itself.
            connectivityCheckTimer.AutoReset = false;
        }

        private void ResetConnectivityCheckTimer()
        {
            // After this the timer is null and later timer calls would throw, so it must not be
            // used between Start and Stop.
            connectivityCheckTimer?.Stop();
            connectivityCheckTimer = null;
        }

        /// <summary>
        /// async void: the timer has no way to observe exceptions, so CheckConnectivity is written
        /// never to throw.
        /// </summary>
        private async void ConnectivityCheckTimerEvent(object sender, ElapsedEventArgs e)
        {
            bool currentConnectivity = await CheckConnectivity();

            Log.Information($"{nameof(ProxyCommanderClient)}: Auto Check Connectivity: {(currentConnectivity ? "Connected" : "Disconnected")}.");
            Connectivity = currentConnectivity;

            // Re-arms after every check, including the one run directly from Start.
            CountNextTimerEvent();
        }

        private void CountNextTimerEvent()
        {
            if (Connectivity)
            {
                connectivityCheckTimer.Interval = ConnectivityCheckInterval.Connected;
            }
            else
            {
                connectivityCheckTimer.Interval = ConnectivityCheckInterval.NotConnected;
            }

            // Re-arms only while running, so a check still pending when Stop ran does not restart
            // the timer.
            connectivityCheckTimer.Enabled = Running;
        }

        /// <summary>
        /// Start connectivity check timer to check connectivity at regular intervals
        /// </summary>
        private void StartConnectivityCheckTimer()
        {
            // Sets the backing field directly so the event below is raised exactly once, even if
            // already false.
            connectivityCheckTimer.Enabled = false;
            connectivity = false;
            // Subscribers always get an initial Disconnected state before the first check result.
            InvokeConnectivityChangedEvent(false);
            // Runs the first check immediately instead of waiting for an interval; null arguments
            // are unused by the handler.
            ConnectivityCheckTimerEvent(null, null);
        }

        /// <summary>
        /// Stop connectivity check timer
        /// </summary>
        private void StopConnectivityCheckTimer()
        {
            connectivityCheckTimer.Enabled = false;
        }

    }
}
