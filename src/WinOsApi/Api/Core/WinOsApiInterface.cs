/*
 * Declares window operations needed from the OS: locating UWP windows by process id, reading
 * titles, and showing, moving, minimizing or hiding windows by handle, plus a keep-alive window.
 */
using Taldaro.Engage.WinOsApi.DataType;
using System.Collections.Generic;

namespace Taldaro.Engage.WinOsApi.Api.Core
{
    internal interface WinOsApiInterface
    {
        void LogApplicationFrameWindowInfo(List<ApplicationFrameWindowInfo> input);
        /// <summary>
        /// Passing no process id sends -1; what that selects is left to the implementation.
        /// </summary>
        List<ApplicationFrameWindowInfo> EnumUwpWindows(int targetUwpAppPid = -1);
        ApplicationFrameWindowInfo FindUwpCoreWindow(int uwpAppPid);
        ApplicationFrameWindowInfo FindUwpAppWindow(int uwpAppPid, string appWindowTitleKeyword);
        bool ShowWindow(int hwnd, int option);
        bool SetWindowPos(int hwnd, int x, int y, int width, int height);
        string GetWindowTitle(int hwnd);
        void MinimizeWindow(int hwnd);
        void HideWindow(int hwnd);
        bool MoveWindowBottomRightOnTop(int hwnd);
        void OpenEngageKeepAliveWindow();
        void ReactivateEngageKeepAliveWindow();
        int GetCurrentProcessId();
    }
}
