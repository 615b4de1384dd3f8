/*
 * Fills in the maximize limits for a window during WM_GETMINMAXINFO. It reads the MINMAXINFO that
 * lParam points to, asks Win32 for the monitor nearest the window and that monitor's work area,
 * rewrites the maximized position and size, and copies the struct back to the same memory.
 */
namespace Dorleren.Cartography.MapUpdate.Client.renu
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Native window helpers of the main window.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// With this flag, MonitorFromWindow returns the nearest monitor even when the window lies
        /// on none, so a window off screen still gets a work area.
        /// </summary>
        private const int MONITOR_DEFAULTTONEAREST = 0x00000002;

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int x;
            public int y;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// A class rather than a struct, so GetMonitorInfo receives a reference it can fill in.
        /// cbSize must hold the marshalled size for the call to accept the buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private class MONITORINFO
        {
            public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
            public RECT rcMonitor = new RECT();
            public RECT rcWork = new RECT();
            public int dwFlags = 0;
        }

        [DllImport("user32")]
        private static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);

        [DllImport("user32")]
        private static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);

        /// <summary>
        /// Answers WM_GETMINMAXINFO (0x24) for a window without system borders: the maximized
        /// window gets the work area of the monitor it is on, so it does not cover the taskbar.
        /// </summary>
        internal static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            // The struct is a copy of the native memory; changes take effect only once it is
            // written back at the end.
            var mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));

            IntPtr monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
            // If no monitor is returned, the struct is written back unchanged.
            if (monitor != IntPtr.Zero)
            {
                var monitorInfo = new MONITORINFO();
                GetMonitorInfo(monitor, monitorInfo);
                RECT rcWorkArea = monitorInfo.rcWork;
                RECT rcMonitorArea = monitorInfo.rcMonitor;
                // The maximized position is relative to the monitor's own origin. For a monitor of
                // (0,0,1920,1080) with a 40-pixel taskbar at the bottom, the work area is
                // (0,0,1920,1040), giving position (0,0) and size 1920×1040. With a 60-pixel
                // taskbar on the left, the work area's left edge is 60, so the position becomes
                // (60,0).
                mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left);
                mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top);
                mmi.ptMaxSize.x = Math.Abs(rcWorkArea.right - rcWorkArea.left);
                mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top);
            }

            // Passing true frees any old contents at lParam before the copy is written.
            Marshal.StructureToPtr(mmi, lParam, true);
        }
    }
}
