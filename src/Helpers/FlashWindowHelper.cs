using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace SelraNor.Helpers
{
    /// <summary>
    /// Flashes a window's caption and taskbar button to draw attention to it, e.g. a new chat
    /// message.
    /// </summary>
    public class FlashWindowHelper
    {
        private const uint FLASHW_ALL = 3;
        private const uint FLASHW_TIMERNOFG = 12;

        private readonly Window window;

        public FlashWindowHelper(Window window)
        {
            this.window = window;
        }

        /// <summary>
        /// Flashes until the window comes to the foreground; a window already in front is not
        /// flashed. Does nothing before the window has been shown (it has no handle yet).
        /// </summary>
        public void FlashApplicationWindow()
        {
            var handle = new WindowInteropHelper(window).Handle;
            if (handle == IntPtr.Zero) return;

            var info = new FLASHWINFO
            {
                cbSize = (uint)Marshal.SizeOf(typeof(FLASHWINFO)),
                hwnd = handle,
                dwFlags = FLASHW_ALL | FLASHW_TIMERNOFG,
                uCount = uint.MaxValue,
                dwTimeout = 0,
            };
            FlashWindowEx(ref info);
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);
    }
}
