/*
 * Platform-invoke declarations for finding a top-level window and bringing it forward, with
 * SW_RESTORE as the ShowWindow command value.
 */
using System.Runtime.InteropServices;

namespace Imports.Helpers
{
    internal static class UserNativeMethods
    {
        [DllImport("User32.dll")]
        public static extern int FindWindow(string className, string windowName);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(int hWnd);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(int hWnd, int nCmdShow);

        public static int SW_RESTORE = 9;
    }
}
