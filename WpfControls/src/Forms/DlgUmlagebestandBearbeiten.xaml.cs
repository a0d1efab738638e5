/*
 * Edits one UmlagekontoBestand through UmlagebestandBearbeitenViewModel. Save writes it via
 * SaveData and closes, Cancel closes without saving, and F1 opens the Umlagekonten help.
 */
using System;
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
  public partial class DlgUmlagebestandBearbeiten
  {
    [NotNull]
    private readonly UmlagebestandBearbeitenViewModel _model;

    public DlgUmlagebestandBearbeiten([NotNull] UmlagekontoBestand umlagekontoBestand)
    {
      try
      {
        // The record is handed to the view model under a wait cursor, which the finally block
        // always resets.
        Mouse.OverrideCursor = Cursors.Wait;
        InitializeComponent();
        _model = new UmlagebestandBearbeitenViewModel(umlagekontoBestand);
        DataContext = _model;
      }
      finally
      {
        Mouse.OverrideCursor = null;
      }
    }

    /// <summary>
    /// The log indent is raised for the save and lowered after the try/catch. Because the error is
    /// caught and shown, the lowering also runs when SaveData fails. On failure the window stays
    /// open.
    /// </summary>
    private void BtnSave(object sender, RoutedEventArgs e)
    {
      Logger.Log("DlgUmlagebestandBearbeiten.BtnSave()");
      Logger.IndentLevel++;

      try
      {
        _model.SaveData();
        Close();
      }
      catch (Exception ex)
      {
        ShowException(ex, "Zwischenbestand bearbeiten");
      }
      Logger.IndentLevel--;
      Logger.Log("DlgUmlagebestandBearbeiten.BtnSave()-finish");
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
