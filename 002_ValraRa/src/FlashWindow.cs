using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace ValraRa
{
    /// <summary>
    /// Flashes a window's caption and taskbar button through user32 FlashWindowEx, to draw the
    /// user to a dialog while the app is in the background.
    /// </summary>
    public static class FlashWindow
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        private const uint FLASHW_STOP = 0;
        private const uint FLASHW_ALL = 3;
        private const uint FLASHW_TIMERNOFG = 12;

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        /// <summary>
        /// Flashes until the window comes to the foreground.
        /// </summary>
        public static void Start(Window window) => Flash(window, FLASHW_ALL | FLASHW_TIMERNOFG);

        public static void Stop(Window window) => Flash(window, FLASHW_STOP);

        private static void Flash(Window window, uint flags)
        {
            FLASHWINFO info = new FLASHWINFO();
            info.cbSize = (uint)Marshal.SizeOf(info);
            info.hwnd = new WindowInteropHelper(window).Handle;
            info.dwFlags = flags;
            info.uCount = uint.MaxValue;
            FlashWindowEx(ref info);
        }
    }
}
