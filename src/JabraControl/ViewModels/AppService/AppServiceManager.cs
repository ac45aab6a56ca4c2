/*
 * Connects this headset-control process to the main app over a Windows AppService connection and
 * routes messages both ways. InitializeConnection opens the connection; only if it opens does it
 * initialize the Jabra and Plantronics device managers and start the proxy commander server.
 * RequestReceived dispatches each incoming message by its keys to a call-update, proxy-commander,
 * driver-installer or audio-rerouting handler, and each handler replies on the same request.
 * Events raised by either device manager go through Request, which applies the state to both
 * managers and forwards the code to the main app. When the service closes, everything is stopped
 * and the process exits.
 */
using Taldaro.Engage.JabraControl.AudioDriverInstaller;
using Taldaro.Engage.JabraControl.AudioRerouting;
using Taldaro.Engage.JabraControl.ViewModels.Jabra;
using Taldaro.Engage.JabraControl.ViewModels.Plantronics;
using Taldaro.Engage.ProxyCommander;
using Taldaro.Engage.ProxyCommander.Messaging.MessagePacker;
using Taldaro.Engage.ViewModels.AppService;
using Serilog;
using System;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;

namespace Taldaro.Engage.JabraControl.ViewModels.AppService
{
    class AppServiceManager
    {
        private AppServiceConnection appServiceConnection;

        /// <summary>
        /// Lazy creation yields one shared instance, built on the first read of Instance.
        /// </summary>
        private static readonly Lazy<AppServiceManager> instance = new Lazy<AppServiceManager>(() => new AppServiceManager());

        /// <summary>
        /// Subscribing here means device events are routed to Request from the first read of
        /// Instance, even before InitializeConnection has opened a connection.
        /// </summary>
        private AppServiceManager()
        {
            // Event Subscription
            JabraDeviceManager.Instance.AppServiceRequest += Request;
            PlantronicsDeviceManager.Instance.AppServiceRequest += Request;
        }

        /// <summary>
        /// Getter for singleton instance.
        /// </summary>
        public static AppServiceManager Instance => instance.Value;

        /// <summary>
        /// Establish connection with main app.
        /// </summary>
        public async Task InitializeConnection()
        {
            // Each call replaces any earlier connection, and the handlers are attached before
            // OpenAsync so no message or close event can arrive unhandled.
            this.appServiceConnection = new AppServiceConnection();
            // Targets the named app service inside this same package.
            this.appServiceConnection.PackageFamilyName = Package.Current.Id.FamilyName;
            this.appServiceConnection.AppServiceName = "TaldaroEngageAppService";
            this.appServiceConnection.RequestReceived += RequestReceived;
            this.appServiceConnection.ServiceClosed += ServiceClosed;

            AppServiceConnectionStatus status = await this.appServiceConnection.OpenAsync();
            if (status != AppServiceConnectionStatus.Success)
            {
                Log.Error("Failed to initialize headsets control service");
                // On failure the field is cleared and the device managers and proxy commander are
                // left unstarted.
                this.appServiceConnection = null;
                return;
            }

            // Initialize
            JabraDeviceManager.Instance.Initialize();
            // Managers start only after the connection is open, so the events they raise can be
            // forwarded through it.
            PlantronicsDeviceManager.Instance.Initialize();

            // Start listening proxy commander requests
            ProxyCommanderServerManager.Instance.Main.Start(RequestReceiverManager.Instance.FromMainApp);
        }

        /// <summary>
        /// Handle request received from AppService communication.
        /// </summary>
        private async void RequestReceived(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args)
        {
            // Being async void, any exception escaping here would be unobserved by the caller; the
            // catch logs it and no response is sent.
            try
            {
                object objRequest;
                // The keys are tested in a fixed order, so a message carrying "request" is treated
                // as a call update even if it also matches a later test.
                if (args.Request.Message.TryGetValue("request", out objRequest))
                {
                    // A value that is not a CallUpdateRequest makes this cast throw, which ends in
                    // the catch below.
                    await ProcessCallUpdateRequest((CallUpdateRequest)objRequest, args);
                    return;
                }

                if (RequestPacker.IsRequestPacket(args.Request.Message))
                {
                    await ProcessProxyCommanderRequest(args.Request.Message, args);
                    return;
                }

                if (args.Request.Message.ContainsKey("AudioDriverInstallerRequest"))
                {
                    await ProcessAudioDriverInstallerRequest(args.Request.Message, args);
                    return;
                }

                if (args.Request.Message.ContainsKey("AudioReroutingRequest"))
                {
                    await ProcessAudioReroutingRequest(args.Request.Message, args);
                    return;
                }

                // A message matching no handler is only logged; the sender gets no response.
                Log.Warning("RequestReceived: Unhandled request.");
            }
            catch (Exception ex)
            {
                Log.Error("RequestReceived: Exception: {0}.", ex.Message);
            }
        }

        /// <summary>
        /// Handle call update request from main app.
        /// </summary>
        private async Task ProcessCallUpdateRequest(CallUpdateRequest request, AppServiceRequestReceivedEventArgs args)
        {
            // ResetDevice reaches only the Plantronics manager; any value not listed falls through
            // with no device action.
            switch (request)
            {
                case CallUpdateRequest.RingOn:
                    JabraDeviceManager.Instance.Ring(true);
                    PlantronicsDeviceManager.Instance.Ring(true);
                    break;

                case CallUpdateRequest.RingOff:
                    JabraDeviceManager.Instance.Ring(false);
                    PlantronicsDeviceManager.Instance.Ring(false);
                    break;

                case CallUpdateRequest.OffHook:
                    JabraDeviceManager.Instance.OffHook(true);
                    PlantronicsDeviceManager.Instance.OffHook(true);
                    break;

                case CallUpdateRequest.OnHook:
                    JabraDeviceManager.Instance.OffHook(false);
                    PlantronicsDeviceManager.Instance.OffHook(false);
                    break;

                case CallUpdateRequest.MuteOn:
                    JabraDeviceManager.Instance.Mute(true);
                    PlantronicsDeviceManager.Instance.Mute(true);
                    break;

                case CallUpdateRequest.MuteOff:
                    JabraDeviceManager.Instance.Mute(false);
                    PlantronicsDeviceManager.Instance.Mute(false);
                    break;

                case CallUpdateRequest.ResetDevice:
                    PlantronicsDeviceManager.Instance.Reset();
                    break;
            }

            // The reply is always true, whatever the request was or whether the devices acted on
            // it.
            var webCallResponse = new ValueSet();
            webCallResponse.Add("result", true);

            await args.Request.SendResponseAsync(webCallResponse);
        }

        /// <summary>
        /// Handle Proxy Commander request from main app.
        /// </summary>
        private async Task ProcessProxyCommanderRequest(ValueSet requestPacket, AppServiceRequestReceivedEventArgs args)
        {
            // The whole packet goes to the main-app receiver, and the ValueSet it returns is sent
            // back unchanged as the response.
            ValueSet response = RequestReceiverManager.Instance.FromMainApp.SignalRequestReceived(requestPacket);

            await args.Request.SendResponseAsync(response);
        }

        /// <summary>
        /// Handle run-time audio driver installation request.
        /// </summary>
        private async Task ProcessAudioDriverInstallerRequest(ValueSet request, AppServiceRequestReceivedEventArgs args)
        {
            // Parse audio driver install request
            bool install = false;
            try
            {
                // The key is known to exist, so this fails only when the value is not a bool; that
                // case is answered with false below.
                install = (bool)request["AudioDriverInstallerRequest"];
            }
            catch (Exception ex)
            {
                Log.Error("Error in parsing AudioDriverInstaller Request: {0}.", ex.Message);

                // Send invalid result
                ValueSet invalidRequestResult = new ValueSet();
                invalidRequestResult.Add("AudioDriverInstallerResult", false);
                await args.Request.SendResponseAsync(invalidRequestResult);
                return;
            }

            // The deferral keeps the request open across the awaited install or uninstall, and the
            // finally completes it even when an exception is thrown.
            AppServiceDeferral deferral = args.GetDeferral();
            try
            {
                // Install or Uninstall
                bool success = false;
                if (install)
                {
                    // true installs and false uninstalls; the awaited bool becomes the reply
                    // value.
                    success = await AudioDriverInstallation.Instance.Install();
                }
                else
                {
                    success = await AudioDriverInstallation.Instance.Uninstall();
                }

                // Send result
                ValueSet result = new ValueSet();
                result.Add("AudioDriverInstallerResult", success);
                await args.Request.SendResponseAsync(result);
            }
            catch (Exception ex)
            {
                // After an unexpected exception no result is sent, so the caller gets no
                // AudioDriverInstallerResult.
                Log.Error("Unexpected error when handling AudioDriverInstaller Request: {0}.", ex.Message);
            }
            finally
            {
                deferral.Complete();
            }
        }

        /// <summary>
        /// Handle run-time audio rerouting request.
        /// </summary>
        private async Task ProcessAudioReroutingRequest(ValueSet request, AppServiceRequestReceivedEventArgs args)
        {
            // Parse audio rerouting request
            string features = string.Empty;
            try
            {
                // A non-string value fails the cast and is answered with false; a null value
                // passes and is handed to Reroute as null.
                features = (string)request["AudioReroutingRequest"];
            }
            catch (Exception ex)
            {
                Log.Error("Error in parsing AudioReroutingRequest Request: {0}.", ex.Message);

                // Send invalid result
                ValueSet invalidRequestResult = new ValueSet();
                invalidRequestResult.Add("AudioReroutingResult", false);
                await args.Request.SendResponseAsync(invalidRequestResult);
                return;
            }

            // Same deferral pattern as the driver installer: held across the awaited Reroute and
            // always completed in finally.
            AppServiceDeferral deferral = args.GetDeferral();
            try
            {
                // Handle feature rerouting request
                bool success = await AudioReroutingManager.Instance.Reroute(features);

                // Send result
                ValueSet result = new ValueSet();
                result.Add("AudioReroutingResult", success);
                await args.Request.SendResponseAsync(result);
            }
            catch (Exception ex)
            {
                // As with the installer, no AudioReroutingResult is sent when this path is taken.
                Log.Error("Unexpected error when handling AudioReroutingRequest: {0}.", ex.Message);
            }
            finally
            {
                deferral.Complete();
            }
        }

        /// <summary>
        /// Handle device trigger request from Jabra/Plantronics device manager.
        /// </summary>
        public async Task Request(CallUpdateRequest request)
        {
            // Hook and mute states are applied to both vendors' managers so all headsets agree,
            // whichever one raised the event; other values such as RingOn are not applied to
            // devices but are still forwarded.
            Log.Debug("Device trigger request: {0}", request);
            switch (request)
            {
                case CallUpdateRequest.OffHook:
                    JabraDeviceManager.Instance.OffHook(true);
                    PlantronicsDeviceManager.Instance.OffHook(true);
                    break;
                case CallUpdateRequest.OnHook:
                    JabraDeviceManager.Instance.OffHook(false);
                    PlantronicsDeviceManager.Instance.OffHook(false);
                    break;
                case CallUpdateRequest.MuteOn:
                    JabraDeviceManager.Instance.Mute(true);
                    PlantronicsDeviceManager.Instance.Mute(true);
                    break;
                case CallUpdateRequest.MuteOff:
                    JabraDeviceManager.Instance.Mute(false);
                    PlantronicsDeviceManager.Instance.Mute(false);
                    break;
            }

            var webCallResponse = new ValueSet();
            // The enum is sent as its integer value under the same "request" key that
            // RequestReceived reads for incoming call updates.
            webCallResponse.Add("request", (int)request);

            // This uses the connection opened by InitializeConnection, and the main app's reply to
            // this message is not read.
            await appServiceConnection.SendMessageAsync(webCallResponse);
        }

        /// <summary>
        /// Handle device trigger request from Jabra/Plantronics device manager.
        /// </summary>
        private async void Request(object sender, CallUpdateRequest request)
        {
            // Adapts the device managers' AppServiceRequest event signature to the awaitable
            // Request; as async void, its exceptions are not seen by the event's raiser.
            await Request(request);
        }

        /// <summary>
        /// Close connection when app closed.
        /// </summary>
        private void ServiceClosed(AppServiceConnection sender, AppServiceClosedEventArgs args)
        {
            // Triggered when the main app side closes the connection.
            Log.Debug("Shutdown headsets control service");

            // Shutdown proxy commander service
            ProxyCommanderServerManager.Instance.Main.Stop();

            // Shutdown headsets
            JabraDeviceManager.Instance.Uninitialize();
            // Proxy commander is stopped before the headsets are released, mirroring the reverse
            // of the start order in InitializeConnection.
            PlantronicsDeviceManager.Instance.Uninitialize();

            // Ends the whole process with code 0 once cleanup is done, so nothing after this line
            // runs.
            Environment.Exit(0);
        }
    }
}
