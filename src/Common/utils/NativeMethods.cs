namespace Common.utils {
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// user32 calls that find the remote desktop window and bring it forward. Off Windows they
    /// throw DllNotFoundException.
    /// </summary>
    internal static class NativeMethods {
        public delegate bool EnumWindowsCallback(IntPtr hWnd, IntPtr lParam);

        public static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumWindows(EnumWindowsCallback callback, IntPtr lParam);

        /// <summary>
        /// Nonzero for a window that is not top-level.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int GetParent(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int max_count);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr insert_after, int x, int y, int cx, int cy, uint flags);
    }
}
