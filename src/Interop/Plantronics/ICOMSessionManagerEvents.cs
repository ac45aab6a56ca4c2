/*
 * Declares the COM callback contract for session-manager notifications, with one method for
 * device-state changes and one for call-state changes. Through ComEventInterface, a delegate added
 * to an event on the _Event interface makes the runtime attach a sink to the COM source, so each
 * COM callback calls the matching delegate.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Interop.Plantronics
{
	/// <summary>
	/// The Guid and TypeIdentifier let the runtime treat this interface as equal to a
	/// same-identified interface in other assemblies.
	/// </summary>
	[ComImport]
	[TypeIdentifier]
	[Guid("EC9236BD-B937-4CB5-B5E6-87A7640E3B99")]
	public interface ICOMSessionManagerEvents
	{

		/// <summary>
		/// COM callers pick each handler by its DispId, not by its name or position.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		void onDeviceStateChanged(
			[In]
				[MarshalAs(UnmanagedType.Interface)]
				COMStateDeviceEventArgs deviceEventArgs);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		void onCallStateChanged(
			[In]
				[MarshalAs(UnmanagedType.Interface)]
				COMCallEventArgs callEventArgs);
	}

	[TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.ICOMSessionManagerEvents_Event")]
	[ComEventInterface(typeof(ICOMSessionManagerEvents), typeof(ICOMSessionManagerEvents))]
	public interface ICOMSessionManagerEvents_Event
	{
		event ICOMSessionManagerEvents_onDeviceStateChangedEventHandler onDeviceStateChanged;

		event ICOMSessionManagerEvents_onCallStateChangedEventHandler onCallStateChanged;
	}

	[TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.ICOMSessionManagerEvents_onCallStateChangedEventHandler")]
	public delegate void ICOMSessionManagerEvents_onCallStateChangedEventHandler(
		[In]
			[MarshalAs(UnmanagedType.Interface)]
			COMCallEventArgs callEventArgs);

	[TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.ICOMSessionManagerEvents_onDeviceStateChangedEventHandler")]
	public delegate void ICOMSessionManagerEvents_onDeviceStateChangedEventHandler(
		[In]
			[MarshalAs(UnmanagedType.Interface)]
			COMStateDeviceEventArgs deviceEventArgs);
}
