/*
 * Strips title-bar buttons from a WPF window by reading its Win32 style word, clearing the chosen
 * bits and writing the word back; both extensions here and the close-button helper in
 * WindowBehavior go through ClearStyle.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace WpfControls
{
    /// <summary>
    /// Removes buttons from a window's title bar. The window must have its native handle, so
    /// callers run this on SourceInitialized.
    /// </summary>
    public static class WindowExtensions
    {
        private const int GwlStyle = -16;
        internal const int WsSysmenu = 0x80000;
        private const int WsMinimizebox = 0x20000;
        private const int WsMaximizebox = 0x10000;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        public static void HideMinimizeAndMaximizeButtons(this Window window)
        {
            ClearStyle(window, WsMinimizebox | WsMaximizebox);
        }

        public static void HideMinimizeButton(this Window window)
        {
            ClearStyle(window, WsMinimizebox);
        }

        internal static void ClearStyle(Window window, int style)
        {
            var handle = new WindowInteropHelper(window).Handle;
            // Only the bits in style are cleared and every other bit read back is kept, so
            // clearing an already-cleared bit changes nothing; for example 0x30000 removes both
            // 0x20000 and 0x10000.
            SetWindowLong(handle, GwlStyle, GetWindowLong(handle, GwlStyle) & ~style);
        }
    }
}
