/*
 * Declares two COM callback interfaces, one for per-device button and mute events and one for
 * base-button events from a device listener, each with a managed event interface and delegates so
 * callers can subscribe through .NET events.
 */
namespace Interop.Plantronics
{
	using System;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;

	[ComImport, Guid("EB2825B9-AA0C-4C96-9153-98CC7BE4701B")]
	public interface ICOMDeviceEvents
	{
		/// <summary>
		/// DispIds here start at 2; the COM source dispatches by these numbers, so they must match
		/// its type library rather than run from 1.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
		void onButtonPressed([MarshalAs(UnmanagedType.Interface)] COMDeviceEventArgs args);

		[MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
		void onMuteStateChanged([MarshalAs(UnmanagedType.Interface)] COMDeviceEventArgs args);
	}

	[ComEventInterface(typeof(ICOMDeviceEvents), typeof(ICOMDeviceEvents))]
	public interface ICOMDeviceEvents_Event
	{
		event ICOMDeviceEvents_onButtonPressedEventHandler onButtonPressed;
		event ICOMDeviceEvents_onMuteStateChangedEventHandler onMuteStateChanged;
	}

	public delegate void ICOMDeviceEvents_onButtonPressedEventHandler([MarshalAs(UnmanagedType.Interface)] COMDeviceEventArgs args);

	public delegate void ICOMDeviceEvents_onMuteStateChangedEventHandler([MarshalAs(UnmanagedType.Interface)] COMDeviceEventArgs args);

	[ComImport, Guid("7C47219D-4C76-4FF5-8FAC-8C0B719BD0B8")]
	public interface ICOMDeviceListenerEvents
	{
		/// <summary>
		/// Its only callback carries DispId 3, matched by number when the source fires it.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
		void onBaseButtonPressed([MarshalAs(UnmanagedType.Interface)] COMDeviceListenerEventArgs args);
	}

	[ComEventInterface(typeof(ICOMDeviceListenerEvents), typeof(ICOMDeviceListenerEvents))]
	public interface ICOMDeviceListenerEvents_Event
	{
		event ICOMDeviceListenerEvents_onBaseButtonPressedEventHandler onBaseButtonPressed;
	}

	public delegate void ICOMDeviceListenerEvents_onBaseButtonPressedEventHandler([MarshalAs(UnmanagedType.Interface)] COMDeviceListenerEventArgs args);
}
