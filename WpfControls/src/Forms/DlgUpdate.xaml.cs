/*
 * Modal window that shows an update process driven by the UpdateHelper handed to its view model.
 * The Update button first asks for a target directory, naming the view model's Dateiname and
 * preset with its Verzeichnis. The download starts only when a non-empty directory comes back. The
 * minimize and maximize buttons are hidden once the native window exists. Errors are shown through
 * the shared message box.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.Update;

using WpfElements;

namespace WpfControls.Forms
{
  /// <summary>
  /// Ansicht des Updatevorgangs
  /// </summary>
  public partial class DlgUpdate : BaseWindow
  {
    [NotNull]
    private readonly UpdateViewModel _model;

    public static void ShowDialog(Window owner, [NotNull] UpdateHelper updateHelper)
    {
      var dlg = new DlgUpdate(updateHelper) { Owner = owner };
      dlg.ShowDialog();
    }

    public DlgUpdate([NotNull] UpdateHelper updateHelper)
    {
      try
      {
        Mouse.OverrideCursor = Cursors.Wait;
        InitializeComponent();
        // SourceInitialized fires once the native window handle exists, which the window-style
        // change needs.
        this.SourceInitialized += (sender, args) => this.HideMinimizeAndMaximizeButtons();
        _model = new UpdateViewModel(updateHelper);
        DataContext = _model;
      }
      finally
      {
        Mouse.OverrideCursor = null;
      }
    }

    private void BtnUpdate(object sender, RoutedEventArgs e)
    {
      try
      {
        var info = string.Format("Wählen Sie bitte ein Verzeichnis für Update-Datei '{0}'", _model.Dateiname);
        // The directory dialog opens with the view model's current Verzeichnis as its starting
        // point.
        var verzeichnis = DlgSelectVerzeichnis.GetVerzeichnis(this, info,_model.Verzeichnis);
        // A null or empty result starts nothing and leaves the window as it was.
        if (!string.IsNullOrEmpty(verzeichnis))
        {
          _model.StartDownload(verzeichnis);
        }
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

    private void ShowHelp()
    {
      Hilfe.Show(HilfeId.Umlagekonten);
    }

    private void Dlg_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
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
