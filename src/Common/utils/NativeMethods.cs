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

        /// <summary>
        /// HWND_TOPMOST.
        /// </summary>
        public static readonly IntPtr hf = new IntPtr(-1);

        [DllImport("user32.dll", EntryPoint = "EnumWindows")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool A(EnumWindowsCallback callback, IntPtr lParam);

        /// <summary>
        /// GetParent: nonzero for a window that is not top-level.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetParent")]
        public static extern int a(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "GetWindowText", CharSet = CharSet.Unicode)]
        public static extern int A(IntPtr hWnd, StringBuilder text, int max_count);

        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool A(IntPtr hWnd, IntPtr insert_after, int x, int y, int cx, int cy, uint flags);
    }
}
