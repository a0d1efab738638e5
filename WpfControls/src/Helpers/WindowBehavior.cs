using System.Windows;

namespace WpfControls.Helpers
{
    /// <summary>
    /// Window settings that need the native window; they are applied once it exists.
    /// </summary>
    public static class WindowBehavior
    {
        /// <summary>
        /// Hiding the close button removes the system menu, so the window is left through its own
        /// buttons only.
        /// </summary>
        public static void SetHideCloseButton(Window window, bool hide)
        {
            if (hide)
            {
                window.SourceInitialized += (sender, args) => WindowExtensions.ClearStyle(window, WindowExtensions.WsSysmenu);
            }
        }
    }
}
