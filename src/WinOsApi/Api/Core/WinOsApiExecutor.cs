 /*
  * Wraps a native window-management library behind WinOsApiInterface, converting between managed
  * window-info objects and the struct wrappers the native calls use. Start registers a managed
  * logging callback with the library and marks the executor running. Every public API call first
  * passes PreExecute, which refuses work while the executor is stopped. Stop unregisters the
  * callback and clears the running state and the cached process id. Native byte results become
  * bools by a non-zero test.
  */
 using System;
 using System.Collections.Generic;
 using System.Linq;

 using System.Runtime.InteropServices;
 using Serilog;

 using Taldaro.Engage.WinOsApi.DataType;


 namespace Taldaro.Engage.WinOsApi.Api.Core
 {
     class WinOsApiExecutor : WinOsApiInterface
     {
         /// <summary>
         /// Holds the delegate passed to configureLogger so the garbage collector cannot reclaim it
         /// while native code may still call through its pointer.
         /// </summary>
         private LoggingFunction loggingDelegate;

         [DllImport("Taldaro.Engage.WinOS.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
         private static extern void configureLogger(LoggingFunction loggingFunction);

         [DllImport("Taldaro.Engage.WinOS.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
         private static extern void logApplicationFrameWindowInfo([In] ApplicationFrameWindowInfoWrapper[] input, int inputLength);

         /// <summary>
         /// SizeParamIndex 2 tells the marshaler that outputLength, the third parameter, gives the
         /// element count of the returned array.
         /// </summary>
         [DllImport("Taldaro.Engage.WinOS.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
         private static extern void enumUwpWindows(
             int targetUwpAppPid, 
             [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct, SizeParamIndex = 2)] out ApplicationFrameWindowInfoWrapper[] output,
             out int outputLength);

         [DllImport("Taldaro.Engage.WinOS.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
         private static extern void findUwpCoreWindow(int uwpAppPid, ref ApplicationFrameWindowInfoWrapper output);

         [DllImport("Taldaro.Engage.WinOS.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
         private static extern void findUwpAppWindow(int uwpAppPid, string appWindowTitleKeyword, ref ApplicationFrameWindowInfoWrapper output);

         [DllImport("Taldaro.Engage.WinOS.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
         private static extern byte showWindow(int hwnd, int option);

         [DllImport("Taldaro.Engage.WinOS.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
         private static extern byte setWindowPos(int hwnd, int x, int y, int width, int height);

         /// <summary>
         /// The marshaler converts the returned BSTR to a managed string and frees it.
         /// </summary>
         [DllImport("Taldaro.Engage.WinOS.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
         [return: MarshalAs(UnmanagedType.BStr)]
         private static extern string getWindowTitle(int hwnd);

         [DllImport("Taldaro.Engage.WinOS.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
         private static extern void minimizeWindow(int hwnd);

         [DllImport("Taldaro.Engage.WinOS.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
         private static extern void hideWindow(int hwnd);

         [DllImport("Taldaro.Engage.WinOS.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
         private static extern byte moveWindowBottomRightOnTop(int hwnd);

         [DllImport("Taldaro.Engage.WinOS.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
         private static extern void openEngageKeepAliveWindow();

         [DllImport("Taldaro.Engage.WinOS.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
         private static extern void reactivateEngageKeepAliveWindow();

         [DllImport("Taldaro.Engage.WinOS.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
         private static extern int getCurrentProcessId();


         /// <summary>
         /// RuntimeExecutor passes the config's AutoStart value here. A failed auto start is only
         /// logged, leaving the instance constructed but not running.
         /// </summary>
         public WinOsApiExecutor(bool autoStart = false)
         {
             Running = false;
             // -1 marks an unknown id while the executor is stopped.
             CurrentPid = -1;

             if(autoStart)
             {
                 if(Start())
                 {
                     Log.Information("WinOsApiExecutor: Auto Start Success.");
                 }
                 else
                 {
                     Log.Error("WinOsApiExecutor: Auto Start Failed.");
                 }
             }
         }

         /// <summary>
         /// Read from native code once in Start and kept until Stop; it is -1 at all other times.
         /// </summary>
         public int CurrentPid { get; private set; }
         public bool Running { get; private set; }

         public bool Start()
         {
             // A second Start does nothing and reports success.
             if(Running)
             {
                 return true;
             }

             if(!ConfigureDll())
             {
                 return false;
             }

             // Running must be set before GetCurrentProcessId, because that call goes through
             // PreExecute and would otherwise return 0 without reaching native code.
             Running = true;
             Log.Information("WinOsApiExecutor: Started.");
             CurrentPid = GetCurrentProcessId();
             Log.Information("WinOsApiExecutor: Current PID = {0}.", CurrentPid.ToString());

             return true;
         }

         public void Stop()
         {
             Log.Information("WinOsApiExecutor: Stopped.");
             Reset();
         }

         private void Reset()
         {
             // The native logger is cleared before the delegate reference is dropped, so native
             // code no longer holds the callback once it can be collected.
             DeconfigureDll();
             Running = false;
             CurrentPid = -1;
         }

         /// <summary>
         /// Shared gate for every public API call. It logs and returns false when the executor is
         /// stopped, and each caller then returns its own empty value such as null, false or 0.
         /// </summary>
         private bool PreExecute()
         {
             if(!Running)
             {
                Log.Error("WinOsApiExecutor: Could not execute. Executor not running.");
                return false;
             }
             Log.Information("WinOsApiExecutor: Execute API.");
             return true;
         }

         private bool ConfigureDll()
         {
             // Each Start creates a fresh delegate and stores it in the field before registering
             // it.
             loggingDelegate = new LoggingFunction(LoggingFunction);
             configureLogger(loggingDelegate);

             return true;
         }

         private void DeconfigureDll()
         {
             configureLogger(null);
             loggingDelegate = null;
         }
         
         /// <summary>
         /// Native code calls this with each log message, which is written at Information level.
         /// </summary>
         private void LoggingFunction(string message)
         {
             Log.Information(message);
         }

         public void LogApplicationFrameWindowInfo(List<ApplicationFrameWindowInfo> input)
         {
             if(!PreExecute())
             {
                 return;
             }
             // Each entry is copied into a wrapper struct field by field, with the window type
             // enum passed as its int value. input must not be null, since the loop reads it
             // directly.
             var inputList = new List<ApplicationFrameWindowInfoWrapper>();
             foreach(var i in input)
             {
                 inputList.Add(
                     new ApplicationFrameWindowInfoWrapper()
                     {
                         hwnd = i.Hwnd,
                         title = i.Title,
                         pid = i.Pid,
                         uwpAppPid = i.UwpAppPid,
                         uwpWindowHwnd = i.UwpWindowHwnd,
                         uwpWindowType = (int) i.UwpWindowType
                     }
                 );
             }
             logApplicationFrameWindowInfo(inputList.ToArray(), inputList.Count);
         }

         public List<ApplicationFrameWindowInfo> EnumUwpWindows(int targetUwpAppPid = -1)
         {
             if(!PreExecute())
             {
                 return null;
             }
             ApplicationFrameWindowInfoWrapper[] output;
             int outputLength;
            // -1, the default, is passed through to the native search unchanged. A null array from
            // native code yields null rather than an empty list.
            enumUwpWindows(targetUwpAppPid, out output, out outputLength);
            if(output == null)
            {
                return null;
            }

            var outputList = new List<ApplicationFrameWindowInfo>();
            foreach(var i in output)
            {
                // Each native struct becomes a managed ApplicationFrameWindowInfo through its
                // copying constructor, and array order is kept.
                outputList.Add(new ApplicationFrameWindowInfo(i));
            }
            return outputList;
         }

        public ApplicationFrameWindowInfo FindUwpCoreWindow(int uwpAppPid)
        {
            if(!PreExecute())
            {
                return null;
            }
            // The native call fills a default-initialised struct passed by reference, which is
            // then copied into a new ApplicationFrameWindowInfo. No found or not-found flag is
            // returned.
            ApplicationFrameWindowInfoWrapper output = new ApplicationFrameWindowInfoWrapper();
            findUwpCoreWindow(uwpAppPid, ref output);

            return new ApplicationFrameWindowInfo(output);
        }

        public ApplicationFrameWindowInfo FindUwpAppWindow(int uwpAppPid, string appWindowTitleKeyword)
        {
            if(!PreExecute())
            {
                return null;
            }
            ApplicationFrameWindowInfoWrapper output = new ApplicationFrameWindowInfoWrapper();
            // appWindowTitleKeyword is marshaled as a UTF-16 string because the import declares
            // CharSet.Unicode.
            findUwpAppWindow(uwpAppPid, appWindowTitleKeyword, ref output);

            return new ApplicationFrameWindowInfo(output);
        }

        public bool ShowWindow(int hwnd, int option)
        {
            if(!PreExecute())
            {
                return false;
            }
            // A zero byte from native code maps to false, and any other value to true.
            return showWindow(hwnd, option) != 0;
        }

        public bool SetWindowPos(int hwnd, int x, int y, int width, int height)
        {
            if(!PreExecute())
            {
                return false;
            }
            return setWindowPos(hwnd, x, y, width, height) != 0;
        }

        /// <summary>
        /// Returns null while the executor is stopped, so a null result does not by itself mean the
        /// window has no title.
        /// </summary>
        public string GetWindowTitle(int hwnd)
        {
            if(!PreExecute())
            {
                return null;
            }
            return getWindowTitle(hwnd);
        }

        public void MinimizeWindow(int hwnd)
        {
            if(!PreExecute())
            {
                return;
            }
            minimizeWindow(hwnd);
        }

        public void HideWindow(int hwnd)
        {
            if(!PreExecute())
            {
                return;
            }
            hideWindow(hwnd);
        }

        public bool MoveWindowBottomRightOnTop(int hwnd)
        {
            if(!PreExecute())
            {
                return false;
            }
            return moveWindowBottomRightOnTop(hwnd) != 0;
        }

        public void OpenEngageKeepAliveWindow()
        {
            if(!PreExecute())
            {
                return;
            }
            openEngageKeepAliveWindow();
        }

        public void ReactivateEngageKeepAliveWindow()
        {
            if(!PreExecute())
            {
                return;
            }
            reactivateEngageKeepAliveWindow();
        }

        public int GetCurrentProcessId()
        {
            if(!PreExecute())
            {
                // Returns 0 while the executor is stopped, whereas CurrentPid holds -1 in that
                // state.
                return 0;
            }
            return getCurrentProcessId();
        }
     }
 }
