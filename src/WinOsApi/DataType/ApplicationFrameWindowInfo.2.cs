using System.Runtime.InteropServices;

namespace Taldaro.Engage.WinOsApi.DataType
{
    //UWP types to mainly identify window type (Phantom Window, UWP Core Window, UWP App Window)
    internal enum UwpWindowType
    {
        /// <summary>
        /// Numeric values match uwpWindowType in the wrapper struct below.
        /// </summary>
        PhantomWindow,
        UwpCoreWindow,
        UwpAppWindow
    }

    //Passed as pointer to c dll methods to receive output
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct ApplicationFrameWindowInfoWrapper
    {
        public int hwnd;
        /// <summary>
        /// Marshalled as a BSTR, so the native side must allocate it as a BSTR.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]      public string title;
        public int pid;
        public int uwpWindowHwnd;
        public int uwpWindowType;
        public int uwpAppPid;
    };

    //Delegate defined for allowing to call managed methods to get logs
    [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    internal delegate void LoggingFunction([MarshalAs(UnmanagedType.BStr)] string message);
}
