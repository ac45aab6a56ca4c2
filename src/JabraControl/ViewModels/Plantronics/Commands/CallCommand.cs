/*
 * A Command whose DoExecute does nothing, so executing it has no effect on the session.
 */
using Interop.Plantronics;

namespace Taldaro.Engage.JabraControl.ViewModels.Plantronics.Commands
{
    internal class CallCommand : Command
    {
        protected override void DoExecute(string command, COMSession session)
        {

        }
    }
}
