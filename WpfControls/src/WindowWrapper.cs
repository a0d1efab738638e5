/*
 * Wraps a WPF window or a raw window handle as a Windows Forms IWin32Window, so Forms APIs
 * expecting an owner can use it.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using IWin32Window = System.Windows.Forms.IWin32Window;

namespace WpfControls
{
    public class WindowWrapper : IWin32Window
    {
        #region Constructors

        public WindowWrapper(IntPtr handle)
        {
            Handle = handle;
        }

        public WindowWrapper(Window window)
        {
            // The helper returns a zero handle if the window's native window does not exist yet.
            Handle = new WindowInteropHelper(window).Handle;
        }

        #endregion

        #region Properties

        public IntPtr Handle { get; }

        #endregion
    }
}
