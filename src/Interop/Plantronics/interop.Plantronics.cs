/*
 * Declares the delegate type for handlers of base events carrying COMBaseEventArgs.
 */
namespace Interop.Plantronics
{
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using System.Runtime.InteropServices.ComTypes;

	public delegate void ICOMBaseEvents_onBaseEventReceivedEventHandler([MarshalAs(UnmanagedType.Interface)] COMBaseEventArgs args);
}
