/*
 * Declares the COM callback interface through which the device SDK raises call events, and the
 * managed event interface and delegates that expose the same two callbacks as ordinary .NET
 * events.
 */
namespace Interop.Plantronics
{
	using System;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;

	/// <summary>
	/// COM API for receiving call events from devices
	/// </summary>
	[ComImport, Guid("2E7842AE-253A-40B7-9DBF-1247CC292EF8")]
	public interface ICOMCallEvents
	{
		/// <summary>
		/// Dispatch callbacks are matched by DispId, not by name, so these numbers must stay as
		/// declared.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
		void onCallRequested([In, MarshalAs(UnmanagedType.Interface)] COMCallRequestEventArgs callRequestedEventArgs);

		[MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
		void onCallStateChanged([In, MarshalAs(UnmanagedType.Interface)] COMCallEventArgs callEventArgs);
	}

	/// <summary>
	/// Pairs each event with the like-named ICOMCallEvents method.
	/// </summary>
	[ComEventInterface(typeof(ICOMCallEvents), typeof(ICOMCallEvents))]
	public interface ICOMCallEvents_Event
	{
		event ICOMCallEvents_onCallRequestedEventHandler onCallRequested;
		event ICOMCallEvents_onCallStateChangedEventHandler onCallStateChanged;
	}

	public delegate void ICOMCallEvents_onCallRequestedEventHandler([In, MarshalAs(UnmanagedType.Interface)] COMCallRequestEventArgs callRequestedEventArgs);

	public delegate void ICOMCallEvents_onCallStateChangedEventHandler([In, MarshalAs(UnmanagedType.Interface)] COMCallEventArgs callEventArgs);
}
