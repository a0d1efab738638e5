using System.Windows;

namespace WpfControls.Forms
{
    /// <summary>
    /// Common base of the program's dialog windows.
    /// </summary>
    public class BaseWindow : Window
    {
    }
}
