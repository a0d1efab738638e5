/*
 * Shows a modal information dialog and reports whether the user confirmed it with OK.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using Lib.Annotations;
using Lib.Enums;

namespace WpfControls.Forms
{
  /// <summary>
  /// Interaction logic for DlgQiNewVersionInfo.xaml
  /// </summary>
  public partial class DlgQiNewVersionInfo 
  {
    #region Private Variables

    private bool _ok;

    #region public static Variables
    
    /// <summary>
    /// Returns true only when Ok_Click ran before the dialog closed. Closing the window any other
    /// way leaves _ok false.
    /// </summary>
    public static bool InfoAnzeigen(Window owner)
    {

      DlgQiNewVersionInfo dlg = new DlgQiNewVersionInfo
      {
        Owner = owner
      };
      dlg.ShowDialog();
      return dlg._ok;
    }

    #endregion
    #endregion

    #region public Functions
    
    public DlgQiNewVersionInfo()
    {
      try
      {
        Mouse.OverrideCursor = Cursors.Wait;
        InitializeComponent();
      }
      finally
      {
        Mouse.OverrideCursor = null;
      }
    }
    #endregion Ereignisse

    #region private Functions
    
    private void Ok_Click(object sender, RoutedEventArgs e)
    {
      _ok = true;
      // ReSharper disable once ExceptionNotDocumented
      Close();
    }



    private void ShowHelp()
    {
      Hilfe.Show(HilfeId.Nichts);
    }

    private void Dlg_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
    {
      // F1 is marked handled and opens help for HilfeId.Nichts.
      if (e.Key == Key.F1)
      {
        e.Handled = true;
        ShowHelp();
      }
    }

    #endregion

  }
}
