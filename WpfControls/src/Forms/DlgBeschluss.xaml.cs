/*
 * Shows a modal dialog for creating or editing one resolution (Beschluss), with a
 * DlgBeschlussViewModel built from an optional building id and an optional resolution id.
 * DlgBeschlusse passes the building id for a new entry and the resolution id for editing. OK saves
 * and closes, a failed save shows the error and keeps the dialog open, and F1 opens the help page.
 */
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;
using WpfControls.Elements;
using WpfElements;

#nullable enable
namespace WpfControls.Forms
{
  public partial class DlgBeschluss : Window
  {

    [NotNull]
    private readonly DlgBeschlussViewModel _model;

    public static void ShowMe(Window owner, int? gebäudeId, int? beschlussId)
    {
      new DlgBeschluss(gebäudeId, beschlussId) { Owner = owner }.ShowDialog();
    }

    public DlgBeschluss(int? gebäudeId, int? beschlussId)
    {
      try
      {
        Mouse.OverrideCursor = Cursors.Wait;
        this.InitializeComponent();
        // Minimize and maximize buttons are hidden once the window handle exists, which is why
        // this runs in SourceInitialized.
        this.SourceInitialized += (sender, args) => WindowExtensions.HideMinimizeAndMaximizeButtons(this);
        this._model = new DlgBeschlussViewModel(gebäudeId, beschlussId);
        this.DataContext = this._model;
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
        // Close is reached only when Speichern does not throw.
        this._model.Speichern();
        this.Close();
      }
      catch (Exception ex)
      {
        this.ExceptionAusgeben(ex);
      }
    }

    private void BtnAbbrechen_OnClick(object sender, RoutedEventArgs e) => this.Close();

    private void ExceptionAusgeben(Exception ex, string header = "Fehler")
    {
      MessageBoxEx.ShowException(this, ex, header);
    }

    private void ShowHelp() => Hilfe.Show(HilfeId.BeschlussSammlung);

    private void DlgBeschluss_OnKeyDown(object? sender, [NotNull] KeyEventArgs e)
    {
      if (e.Key != Key.F1)
        return;
      e.Handled = true;
      this.ShowHelp();
    }
  }
}
