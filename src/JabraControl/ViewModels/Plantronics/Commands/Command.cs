/*
 * Base for Plantronics headset commands: Execute runs the subclass's DoExecute and logs any
 * exception as an error instead of letting it reach the caller.
 */
using Interop.Plantronics;
using Serilog;
using System;
using System.Windows;

namespace Taldaro.Engage.JabraControl.ViewModels.Plantronics.Commands
{
    internal abstract class Command : ICommand
    {
        protected abstract void DoExecute(string command, COMSession session);

        public void Execute(string command, COMSession session)
        {
            try
            {
                DoExecute(command, session);
            }
            catch (Exception e)
            {
                Log.Error("Failed to execute Plantronics headset command {0}: {1}", command, e.Message);
            }
        }
    }
}
