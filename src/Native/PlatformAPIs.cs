/*
 * Imports Windows CE ShowWindow from coredll plus the show-command value that minimizes a window.
 */
using System;
using System.Runtime.InteropServices;

namespace LORROLIO.Native
{
    public class PlatformAPIs
    {
        [DllImport("coredll.dll")]
        public static extern Int32 ShowWindow(IntPtr hWnd, int nCmdShow);

        public const int SW_MINIMIZED = 6;
    }
}
