/*
 * Modal dialog in which the user chooses how an Umlagekonto is to be set up. GetKontoanlageTyp
 * passes both flags straight to the view model, shows the dialog and returns UmlagekontoAuswahl
 * after it closes. That property is written only when OK's call to GetAuswahl succeeds; cancelling
 * leaves it at its default. Errors from GetAuswahl are shown in the shared message box and keep
 * the dialog open.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Lib;
using Lib.Annotations;
using Lib.Optionen;
using Lib.ViewModels;

using WpfElements;

namespace WpfControls.Forms
{
  /// <summary>
  /// Umlagekonto anlegen
  /// </summary>
  public partial class DlgUmlagekontoTyp
  {
    [NotNull]
    private readonly DlgUmlagekontotypViewModel _model;

    public static UmlagekontoAuswahl GetKontoanlageTyp(Window owner, bool nurGebäude, bool mitEditOption)
    {
      var dlg = new DlgUmlagekontoTyp(nurGebäude, mitEditOption) { Owner = owner };
      dlg.ShowDialog();

      // The property is still readable here because only the window closed; the dialog object
      // remains.
      return dlg.UmlagekontoAuswahl;
    }

    /// <summary>
    /// The private setter means only BtnOk_OnClick writes it, and only after GetAuswahl returned
    /// without throwing.
    /// </summary>
    public UmlagekontoAuswahl UmlagekontoAuswahl { get; private set; }

    public DlgUmlagekontoTyp(bool nurGebäude, bool mitEditOption)
    {
      try
      {
        Mouse.OverrideCursor = Cursors.Wait;
        InitializeComponent();

        _model = new DlgUmlagekontotypViewModel(nurGebäude, mitEditOption);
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
        // If GetAuswahl throws, Close is skipped and the previous value is kept.
        UmlagekontoAuswahl = _model.GetAuswahl();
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

    private void ShowException(Exception ex, string header = "Fehler")
    {
      MessageBoxEx.ShowException(this,ex,header);
    }
  }
}
