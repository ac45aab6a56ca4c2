/*
 * Opens and closes this program's session with the Plantronics runtime. Initialize registers a
 * session, subscribes to device state changes, builds the session-manager, session and device
 * listeners, and then binds the device. Uninitialize undoes these steps in reverse, device first,
 * and clears every field in its finally. Both log failures instead of throwing.
 */
using Taldaro.Engage.JabraControl.ViewModels.Plantronics.EventListeners;
using Interop.Plantronics;
using Serilog;
using System;

namespace Taldaro.Engage.JabraControl.ViewModels.Plantronics
{
    internal partial class PlantronicsDeviceManager
    {
        /// <summary>
        /// Registers a session with the Plantronics runtime, listens to its events and binds the active device.
        /// </summary>
        public void Initialize()
        {
            try
            {
                sessionManager = new COMSessionManager();
                session = sessionManager.Register("Taldaro Engage");
                sessionManagerEvents = (ICOMSessionManagerEvents_Event)sessionManager;
                sessionManagerEvents.onDeviceStateChanged += SessionManagerEvents_OnDeviceStateChanged;

                sessionManagerEventsListener = new SessionManagerEventsListener(sessionManagerEvents);
                sessionEventsListener = new SessionEventsListener(session);
                // The lambda reads AppServiceRequest on each call, so handlers added after
                // Initialize still get the device's requests, and requests with no handler are
                // dropped.
                deviceEventsListener = new DeviceEventsListener((sender, request) => AppServiceRequest?.Invoke(sender, request));

                AttachDevice();
            }
            catch (Exception e)
            {
                // A failure leaves the fields set up to that point; Uninitialize null-checks each
                // of them, so it can still release them.
                Log.Warning("Failed to initialize Plantronics session: {0}", e.Message);
            }
        }

        /// <summary>
        /// Undoes Initialize; the fields end null even when the runtime fails on the way.
        /// </summary>
        public void Uninitialize()
        {
            try
            {
                DetachDevice();
                if (sessionManagerEvents != null)
                {
                    sessionManagerEvents.onDeviceStateChanged -= SessionManagerEvents_OnDeviceStateChanged;
                }
                sessionManagerEventsListener?.Unhook();
                sessionEventsListener?.Unhook();
                if (session != null)
                {
                    // A non-null session implies a session manager, since Initialize creates the
                    // manager before registering.
                    sessionManager.UnRegister(session);
                }
            }
            catch (Exception e)
            {
                // A throw skips the remaining steps, so the session may stay registered, but
                // finally still drops every reference.
                Log.Error("Failed to uninitialize Plantronics session: {0}", e.Message);
            }
            finally
            {
                sessionManagerEventsListener = null;
                sessionEventsListener = null;
                deviceEventsListener = null;
                sessionManagerEvents = null;
                session = null;
                sessionManager = null;
            }
        }
    }
}
