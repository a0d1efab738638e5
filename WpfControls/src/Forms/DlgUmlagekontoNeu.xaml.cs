/*
 * Modal dialog that collects the data for a new Umlagekonto. GetNewUmlagekonto opens it, waits for
 * it to close and returns the public Umlagekonto field. That field is set only when OK's request
 * to the view model succeeds; cancelling or closing leaves it unset. The view model is built from
 * the list of existing numbers and bound as DataContext. F1 opens the help page.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.Model;
using Lib.ViewModels.frmUmlagekonto;

using WpfElements;

namespace WpfControls.Forms
{
  /// <summary>
  /// Neue Umlagekonto anlegen
  /// </summary>
  public partial class DlgUmlagekontoNeu
  {
    /// <summary>
    /// Written only by BtnOk_OnClick. It is read by GetNewUmlagekonto after ShowDialog returns,
    /// because the dialog object and this field outlive the closed window.
    /// </summary>
    public Umlagekonto Umlagekonto;
    [NotNull]
    private readonly UmlagekontoNeuViewModel _model;

    public static Umlagekonto GetNewUmlagekonto(Window owner, [NotNull] List<string> existierendeNummern)
    {
      var dlg = new DlgUmlagekontoNeu(existierendeNummern) { Owner = owner };
      dlg.ShowDialog();
      return dlg.Umlagekonto;
    }

    public DlgUmlagekontoNeu([NotNull] List<string> existierendeNummern)
    {
      try
      {
        // The wait cursor covers InitializeComponent and view-model construction. The finally
        // block clears it even if either throws, so the cursor is not left as the wait cursor.
        Mouse.OverrideCursor = Cursors.Wait;
        InitializeComponent();
        _model = new UmlagekontoNeuViewModel(existierendeNummern);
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
        // The result is stored before Close. If GetUmlagekonto throws, the field stays unset, the
        // error is shown and the dialog remains open for correction.
        Umlagekonto = _model.GetUmlagekonto();
        Close();
      }
      catch (Exception ex)
      {
        ShowException(ex, "Fehler");
      }
    }

    private void BtnClose_OnClick(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void ShowHelp()
    {
      Hilfe.Show(HilfeId.UmlagekontoNeu);
    }

    private void DlgUmlagekontoNeu_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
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
