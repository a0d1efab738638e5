/*
 * Shows a modal dialog for the billing options of one building and report type, bound to an
 * AbrechnungsoptionenViewModel. GetAbrechnungsoptionen opens the dialog and returns the model only
 * when OK was confirmed, otherwise null. On OK the sort order from the Umlagekonten control is
 * copied into the model and the settings are saved before the confirmation flag is set.
 */
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;
using WpfControls.Controls;
using WpfElements;

#nullable enable
namespace WpfControls.Forms
{
  public partial class DlgAbrechnungsoptionen : BaseWindow
  {

    [NotNull]
    private readonly AbrechnungsoptionenViewModel _model;
    /// <summary>
    /// Set only in BtnOk_OnClick, so closing by the close button or the window frame leaves it
    /// false and Model returns null.
    /// </summary>
    private bool _istOk;

    public static AbrechnungsoptionenViewModel? GetAbrechnungsoptionen(
      Window owner,
      int gebäudeId,
      ReportType reportType)
    {
      DlgAbrechnungsoptionen dialog = new DlgAbrechnungsoptionen(gebäudeId, reportType) { Owner = owner };
      // ShowDialog blocks until the window closes, so Model is read only after _istOk has its
      // final value.
      dialog.ShowDialog();
      return dialog.Model;
    }

    public AbrechnungsoptionenViewModel? Model => this._istOk ? this._model : null;

    public DlgAbrechnungsoptionen(int gebäudeId, ReportType reportType)
    {
      try
      {
        // The wait cursor covers the whole setup, and the finally block resets it even when
        // InitializeComponent or the view model constructor throws and the exception leaves the
        // constructor.
        Mouse.OverrideCursor = Cursors.Wait;
        this.InitializeComponent();
        this._model = new AbrechnungsoptionenViewModel(gebäudeId, reportType);
        this.DataContext = this._model;
        // The sort control starts from the configured order, and its second argument is false only
        // for GeldkontoAbrechnung.
        this.MyCtrlSortierungUmlagekonten.Ini(Global.Konfig.AbrechnungSortierungUmlagekonten, reportType != ReportType.GeldkontoAbrechnung);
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
        // The sort order is copied into the model first so that SaveEinstellungen stores it.
        this._model.SortierungUmlagekonten = this.MyCtrlSortierungUmlagekonten.GetSortierung();
        this._model.SaveEinstellungen();
        // With Testdruck only OK in the warning sets _istOk, and Cancel still closes the dialog,
        // with the settings already saved but Model returning null.
        if (this._model.Testdruck)
        {
          if (WpfElements.MessageBoxEx.Show(this, "Bitte beachten Sie, dass Sie die Fehleranalyse ausführen. Die vom System festgestellten Differenzen werden in dem Druck angezeigt. Sie sollten diese Option nur für interne Zwecke nutzen.", "Hinweis", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, MessageBoxResult.None, null, null) == MessageBoxResult.OK)
            this._istOk = true;
        }
        else
          this._istOk = true;
        this.Close();
      }
      catch (Exception ex)
      {
        // On failure the dialog stays open and _istOk keeps its value.
        this.ShowException(ex);
      }
    }

    private void BtnClose_OnClick(object sender, RoutedEventArgs e) => this.Close();

    private void ShowHelp() => Hilfe.Show(this._model.GetHilfeId());

    private void DlgAbrechnungsoptionen_OnKeyDown(object? sender, [NotNull] KeyEventArgs e)
    {
      if (e.Key != Key.F1)
        return;
      e.Handled = true;
      this.ShowHelp();
    }

    private void ShowException(Exception ex, string header = "Fehler")
    {
      WpfElements.MessageBoxEx.ShowException(this, ex, header);
    }
  }
}
