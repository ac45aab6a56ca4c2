/*
 * Commands run a string command against a COMSession; CommandType marks device versus
 * device-listener commands.
 */
using Interop.Plantronics;
using Serilog;

namespace Taldaro.Engage.JabraControl.ViewModels.Plantronics.Commands
{
    internal enum CommandType
    {
        DeviceCommand,
        DeviceListenerCommand
    }

    internal interface ICommand
    {
        void Execute(string command, COMSession session);
    }
}
