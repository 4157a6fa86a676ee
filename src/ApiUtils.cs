using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace CalvaTro
{
    /// <summary>
    /// The Win32 declarations that the application framework calls.
    /// </summary>
    public static class ApiUtils
    {
        public const int SW_SHOWNORMAL = 1;
        public const int SW_RESTORE = 9;

        /// <summary>
        /// The placement of a window: its show state and its positions.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public Point ptMinPosition;
            public Point ptMaxPosition;
            public Rectangle rcNormalPosition;
        }

        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(string lpFileName);

        /// <summary>
        /// Loads a library into the process and keeps it loaded, so that it is at hand when it is needed.
        /// </summary>
        /// <param name="libraryName">The name of the library.</param>
        public static void InitLibCache(string libraryName)
        {
            if (LoadLibrary(libraryName) == IntPtr.Zero)
                throw new DllNotFoundException("Could not load " + libraryName);
        }
    }
}
