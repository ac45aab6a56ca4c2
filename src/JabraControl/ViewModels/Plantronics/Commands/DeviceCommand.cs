/*
 * Drives the ring state of the session's active Plantronics device through its host command
 * object. The command string selects the action: RingOn sets ringing, RingOff clears it, and any
 * other string does nothing. A missing device or host command is only logged at debug level. COM
 * or other exceptions from setting the ring are logged as errors rather than thrown.
 */
using Interop.Plantronics;
using Serilog;
using System;
using System.Runtime.InteropServices;

namespace Taldaro.Engage.JabraControl.ViewModels.Plantronics.Commands
{
    internal class DeviceCommand : Command
    {
        /// <summary>
        /// These are public static fields, not constants; PlantronicsDeviceManager passes these
        /// same values, and DoExecute matches them by string equality.
        /// </summary>
        public static string RingOn = "ringon";
        public static string RingOff = "ringoff";

        protected override void DoExecute(string command, COMSession session)
        {
            var device = session.GetActiveDevice();
            if (device != null)
            {
                var hostCommand = device.HostCommand;
                if (hostCommand != null)
                {
                    try
                    {
                        if (command == RingOn)
                        {
                            hostCommand.SetRing = true;
                            Log.Debug("Start ringing Plantronics device: {0}", device.ProductName);
                        }
                        else if (command == RingOff)
                        {
                            hostCommand.SetRing = false;
                            Log.Debug("Stop ringing Plantronics device: {0}", device.ProductName);
                        }
                    }
                    catch (COMException e)
                    {
                        Log.Error("Failed to execute Plantronics device command {0}, COM exception: {1}", command, e.Message);
                    }
                    catch (Exception e)
                    {
                        Log.Error("Failed to execute Plantronics device command {0}: {1}", command, e.Message);
                    }
                }
                else
                {
                    Log.Debug("Could not retrieve Plantronics host command object");
                }
            }
            else
            {
                Log.Debug("Could not retrieve Plantronics device object");
            }
        }
    }
}
