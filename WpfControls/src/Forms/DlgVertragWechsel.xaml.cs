/*
 * Modal dialog that collects the parameters for a change of contract data for one dwelling, with a
 * flag for an owner change. GetVertragwechselParameter shows it and returns _result. That field is
 * filled only when OK's GetParameter succeeds. A nested dialog can create a new address for the
 * same dwelling id. The view model is disposed when the window closes, so it must not be touched
 * after Closed.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Lib;
using Lib.Annotations;
using Lib.Parameters;
using Lib.ViewModels;

using WpfElements;

namespace WpfControls.Forms
{
  /// <summary>
  /// Dialog Vertragsdaten-Wechsel beim Vertragsabschluss
  /// </summary>
  public partial class DlgVertragWechsel
  {
    /// <summary>
    /// Stays at its default unless Ok_Click completes GetParameter; cancelling or closing returns
    /// that default.
    /// </summary>
    private VertragwechselParameter _result;
    [NotNull]
    private readonly DlgVertragwechselViewModel _model;

    public static VertragwechselParameter GetVertragwechselParameter(Window owner, bool eigentümerWechsel, int wohnungId)
    {
      var dlg = new DlgVertragWechsel(eigentümerWechsel, wohnungId) { Owner = owner };
      dlg.ShowDialog();
      // Readable after ShowDialog because only the window closed, not the dialog object.
      return dlg._result;
    }

    public DlgVertragWechsel(bool eigentümerWechsel, int wohnungId)
    {
      try
      {
        Mouse.OverrideCursor = Cursors.Wait;
        InitializeComponent();
        this.SourceInitialized += (sender, args) => this.HideMinimizeAndMaximizeButtons();
        _model = new DlgVertragwechselViewModel(eigentümerWechsel,wohnungId);
        DataContext = _model;
      }
      finally
      {
        Mouse.OverrideCursor = null;
      }
    }

    private void BtnAbbrechen_OnClick(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // The result is assigned only after GetParameter returns. If it throws, _result is
        // untouched, the message is shown and the dialog stays open.
        var result = _model.GetParameter();
        _result = result;
        Close();
      }
      catch (Exception ex)
      {
        ShowException(ex, "Fehler");
      }
    }

    private void NeueAdresse(object sender, RoutedEventArgs e)
    {
      try
      {
        // The address dialog receives the view model's WohnungId and runs modally over this one.
        var dlg = new DlgAdresseAnlegen(_model.WohnungId) { Owner = this };
        dlg.ShowDialog();
      }
      catch (Exception ex)
      {
        ShowException(ex, "Fehler");
      }
    }

    private void ShowException(Exception ex, string header = "Fehler")
    {
      MessageBoxEx.ShowException(this, ex, header);
    }

    private void DlgVertragWechsel_OnClosed(object sender, EventArgs e)
    {
      // Closed fires once however the window was left (OK, cancel or the title bar), so this
      // single Dispose covers every exit path.
      _model.Dispose();
    }

    private void ShowHelp()
    {
      Hilfe.Show(Lib.Enums.HilfeId.Umlagekonten);
    }

    private void Dlg_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
    {
      if (e.Key == Key.F1)
      {
        e.Handled = true;
        ShowHelp();
      }
    }
  }
}
