/*
 * Modal options dialog around MhgViewModel. The constructor loads the view model under a wait
 * cursor, OK saves through SaveData and closes, and Cancel closes without saving. A save error is
 * shown and keeps the dialog open. F1 and the help button open the same help topic.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.ViewModels;

using WpfElements;

namespace WpfControls.Forms
{
  public partial class DlgMhgOptionen
  {
    [NotNull]
    private readonly MhgViewModel _model;

    public static void ShowMe(Window parent)
    {
      var dlg = new DlgMhgOptionen { Owner = parent };
      dlg.ShowDialog();
    }

    public DlgMhgOptionen()
    {
      try
      {
        Mouse.OverrideCursor = Cursors.Wait;
        InitializeComponent();

        _model = new MhgViewModel();
        DataContext = _model;
      }
      finally
      {
        Mouse.OverrideCursor = null;
      }
    }

    private void BtnOk_OnClick(object sender, RoutedEventArgs e)
    {
      try
      {
        // Close runs only if SaveData returns normally, so the entered values stay visible after a
        // failure.
        _model.SaveData();
        Close();
      }
      catch (Exception ex)
      {
        ShowException(ex, "Fehler");
      }
    }

    private void BtnAbbrechen_OnClick(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void BtnHilfe_OnClick(object sender, RoutedEventArgs e)
    {
      ShowHelp();
    }

    private void ShowHelp()
    {
      Hilfe.Show(HilfeId.Mieterhöhungsparameter);
    }

    private void DlgMhgOptionen_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
    {
      if (e.Key == Key.F1)
      {
        e.Handled = true;
        ShowHelp();
      }
    }

    private void ShowException(Exception ex, string header = "Fehler")
    {
      MessageBoxEx.ShowException(this, ex, header);
    }
  }
}
