/*
 * Applies mute and call-state commands to the active Plantronics device through its device
 * listener object. MuteOn and MuteOff set the listener's mute flag, while OffHook and OnHook call
 * InCall with true or false; any other string is ignored. Missing device or listener objects are
 * logged as errors, and exceptions from the COM calls are logged instead of rethrown.
 */
using Interop.Plantronics;
using Serilog;
using System;
using System.Runtime.InteropServices;

namespace Taldaro.Engage.JabraControl.ViewModels.Plantronics.Commands
{
    internal class DeviceListenerCommand : Command
    {
        public static string MuteOn = "muteon";
        public static string MuteOff = "muteoff";
        public static string OnHook = "onhook";
        public static string OffHook = "offhook";

        protected override void DoExecute(string command, COMSession session)
        {
            var device = session.GetActiveDevice();
            if (device != null)
            {
                var deviceListener = device.DeviceListener;
                if (deviceListener != null)
                {
                    try
                    {
                        if (command == MuteOn)
                        {
                            // The flag is written only when it differs, so a repeated MuteOn
                            // leaves the device untouched but still logs.
                            if (deviceListener.mute != true)
                            {
                                deviceListener.mute = true;
                            }
                            Log.Debug("Mute Plantronics device: {0}", device.ProductName);
                        }
                        else if (command == MuteOff)
                        {
                            // The flag is written only when it is currently true; otherwise the
                            // device is already unmuted and only the log line runs.
                            if (deviceListener.mute == true)
                            {
                                deviceListener.mute = false;
                            }
                            Log.Debug("Unmute Plantronics device: {0}", device.ProductName);
                        }
                        else if (command == OffHook)
                        {
                            // Unlike mute, InCall is called every time without checking the
                            // current call state.
                            deviceListener.InCall(true);
                            Log.Debug("Off hook Plantronics device: {0}", device.ProductName);
                        }
                        else if (command == OnHook)
                        {
                            deviceListener.InCall(false);
                            Log.Debug("On hook Plantronics device: {0}", device.ProductName);
                        }
                    }
                    catch (COMException e)
                    {
                        Log.Error("Failed to execute Plantronics device listener command {0}, COM exception: {1}", command, e.Message);
                    }
                    catch (Exception e)
                    {
                        Log.Error("Failed to execute Plantronics device listener command {0}: {1}", command, e.Message);
                    }
                }
                else
                {
                    Log.Error("Could not retrieve Plantronics device listener object while executing command: {0}", command);
                }
            }
            else
            {
                Log.Error("Could not retrieve Plantronics device object");
            }
        }
    }
}
