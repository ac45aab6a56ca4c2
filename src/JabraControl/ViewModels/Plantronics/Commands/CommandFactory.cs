/*
 * Maps a CommandType to a new command instance on each call; types other than DeviceCommand and
 * DeviceListenerCommand yield null, which callers must check.
 */
namespace Taldaro.Engage.JabraControl.ViewModels.Plantronics.Commands
{
    internal class CommandFactory
    {
        public static ICommand GetCommand(CommandType commandType)
        {
            switch (commandType)
            {
                case CommandType.DeviceCommand:
                    return new DeviceCommand();
                case CommandType.DeviceListenerCommand:
                    return new DeviceListenerCommand();
                default:
                    return null;
            }
        }
    }
}
