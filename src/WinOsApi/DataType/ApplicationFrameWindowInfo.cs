 /*
  * Managed form of the window information exchanged with the native library. The parameterless
  * constructor leaves Title empty and both process ids at -1, while the wrapper constructor copies
  * each field and casts the stored int back to UwpWindowType.
  */
 namespace Taldaro.Engage.WinOsApi.DataType
 {
     class ApplicationFrameWindowInfo
     {
         public string Title { get; set; } = "";
         public int Pid { get; set; } = -1;
         public int UwpAppPid { get; set; } = -1;
         public ApplicationFrameWindowInfo()
         {

         }

         public ApplicationFrameWindowInfo(ApplicationFrameWindowInfoWrapper dataWrapper)
         {
             Hwnd = dataWrapper.hwnd;
             Title = dataWrapper.title;
             Pid = dataWrapper.pid;
             UwpWindowHwnd = dataWrapper.uwpWindowHwnd;
             UwpWindowType = (UwpWindowType) dataWrapper.uwpWindowType;
             UwpAppPid = dataWrapper.uwpAppPid;
         }

         public int Hwnd { get; set; }
         public int UwpWindowHwnd { get; set; }
         public UwpWindowType UwpWindowType { get; set; }
     }
 }
