/*
 * Asks the user in a modal dialog whether to continue. Weiter returns true only when the OK button
 * closed the dialog. It returns false for the close button or any other way of closing the window.
 */
using System.Windows;

namespace WpfControls.Forms
{
  /// <summary>
  /// Interaction logic for DlgRemoteunterstützung.xaml
  /// </summary>
  public partial class DlgRemoteunterstützung
  {
    #region Private Variables

    private bool _istWeiter;

    #endregion

    #region public static Variables
    
    public static bool Weiter(Window owner)
    {

      DlgRemoteunterstützung dlg = new DlgRemoteunterstützung
      {
        Owner = owner
      };
      dlg.ShowDialog();
      return dlg._istWeiter;
    }
    #endregion
    #region public Functions
    
    public DlgRemoteunterstützung()
    {
      InitializeComponent();
    }
    #endregion Ereignisse

    #region private Functions
    
    private void BtnOk_OnClick(object sender, RoutedEventArgs e)
    {
      _istWeiter = true;
      // ReSharper disable once ExceptionNotDocumented
      Close();
    }

    private void BtnClose_OnClick(object sender, RoutedEventArgs e)
    {
      _istWeiter = false;
      // ReSharper disable once ExceptionNotDocumented
      Close();
    }

    #endregion

  }
}
