/*
 * Declares P/Invoke entry points for GDI device contexts (create, query capabilities, delete) and
 * for user32 window restore and focus. A DC obtained from CreateDC is released with DeleteDC.
 */
using System;
using System.Runtime.InteropServices;

namespace FilmPrint
{
    public class Win32Api
    {
        [DllImport("gdi32.dll")]
        extern public static int GetDeviceCaps(IntPtr hdc, int index);
        [DllImport("gdi32.dll")]
        extern public static IntPtr CreateDC(string lpszDriver, string lpszDevice, string lpszOutput, IntPtr lpInitData);
        [DllImport("gdi32.dll")]
        extern public static bool DeleteDC(IntPtr hdc);

        [DllImport("user32.dll")]
        extern public static bool SetForegroundWindow(IntPtr hWnd);
        /// <summary>
        /// nCmdShow takes show-window codes such as Common.SW_RESTORE.
        /// </summary>
        [DllImport("user32.dll")]
        extern public static bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        extern public static bool IsIconic(IntPtr hWnd);
    }
}
