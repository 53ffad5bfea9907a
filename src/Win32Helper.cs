/*
 * Declares P/Invoke entry points: SetForegroundWindow, which App uses to raise an already running
 * copy, and the MCI command-string function from winmm.
 */
using System;
using System.Runtime.InteropServices;

namespace ScanToolkit
{
    internal class Win32Helper
    {
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("winmm.dll", EntryPoint = "mciSendString", CharSet = CharSet.Auto)]
        public static extern int MciSendString(string lpstrCommand, string lpstrReturnString,
            int uReturnLength, int hwndCallback);
    }
}
