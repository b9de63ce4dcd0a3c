/*
 * Declares user32 calls that map a window handle to its monitor and read that monitor's full and
 * work-area rectangles into sequential-layout structs.
 */
using System;
using System.Runtime.InteropServices;

namespace VallaNo.Win32
{
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int x;
        public int y;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        /// <summary>
        /// Math.Abs keeps the size non-negative even with swapped edges; left 100 and right 40 give
        /// 60.
        /// </summary>
        public int Width { get { return Math.Abs(right - left); } }
        public int Height { get { return Math.Abs(bottom - top); } }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public class MONITORINFO
    {
        /// <summary>
        /// GetMonitorInfo reads cbSize to learn the structure's size, so it must hold the
        /// marshalled size before the call.
        /// </summary>
        public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
        public RECT rcMonitor = new RECT();
        public RECT rcWork = new RECT();
        public int dwFlags = 0;
    }

    /// <summary>user32 calls of the custom-chrome window.</summary>
    public static class WindowsApi
    {
        [DllImport("user32")]
        public static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);

        [DllImport("user32")]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, [In, Out] MONITORINFO lpmi);
    }
}
