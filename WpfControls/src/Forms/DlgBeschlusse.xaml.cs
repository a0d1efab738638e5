/*
 * Lists resolutions in a grid bound to DlgBeschlusseViewModel, where the selected Beschluss drives
 * editing and deleting and the selected Gebäude drives creating; both open DlgBeschluss modally.
 * Printing collects the selected grid records in their displayed order and passes them with the
 * "Beschluss-Sammlung" report to ReportHelper. The view model is disposed when the window closes.
 */
using Infragistics.Windows.DataPresenter;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using WpfControls.Elements;
using WpfControls.Helpers;
using WpfElements;

#nullable enable
namespace WpfControls.Forms
{
  public partial class DlgBeschlusse : Window
  {

    [NotNull]
    private readonly DlgBeschlusseViewModel _model;

    public static void ShowMe(Window owner)
    {
      new DlgBeschlusse() { Owner = owner }.ShowDialog();
    }

    public DlgBeschlusse()
    {
      try
      {
        Mouse.OverrideCursor = Cursors.Wait;
        this.InitializeComponent();
        // The cursor is reset here as well as in the finally block, once the window handle has
        // been created.
        this.SourceInitialized += (sender, args) =>
        {
          WindowExtensions.HideMinimizeAndMaximizeButtons(this);
          Mouse.OverrideCursor = null;
        };
        this._model = new DlgBeschlusseViewModel();
        this.DataContext = this._model;
      }
      finally
      {
        Mouse.OverrideCursor = null;
      }
    }

    private void DataGrid_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      this.Edit();
    }

    private void BtnClose(object sender, RoutedEventArgs e) => this.Close();

    private void BtnLöschen_OnClick(object sender, RoutedEventArgs e)
    {
      try
      {
        // Without a selection deleting silently does nothing, unlike Edit, which reports a
        // message.
        if (this._model.Beschluss == null)
          return;
        if (WpfElements.MessageBoxEx.Show(this, string.Format("Möchten Sie den Beschluss Nr:{0} löschen?", this._model.Beschluss.Nummer), "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.None, null, null) != MessageBoxResult.Yes)
          return;
        this._model.Löschen();
      }
      catch (Exception ex)
      {
        this.ShowException(ex);
      }
    }

    private void BtnBearbeiten_OnClick(object sender, RoutedEventArgs e) => this.Edit();

    private void Edit()
    {
      try
      {
        if (this._model.Beschluss == null)
          throw new ApplicationException("Wählen Sie bitte eine Zeile zum Bearbeiten!");
        // A null building id with a resolution id opens the dialog for editing that resolution,
        // and this list stays blocked until it closes.
        DlgBeschluss.ShowMe(this, null, this._model.Beschluss.Id);
      }
      catch (Exception ex)
      {
        this.ShowException(ex);
      }
    }

    private void BtnNeu_OnClick(object sender, RoutedEventArgs e)
    {
      try
      {
        if (this._model.Gebäude == null)
          throw new ApplicationException("Wählen Sie bitte ein Gebäude aus!");
        DlgBeschluss.ShowMe(this, this._model.Gebäude.Id, null);
      }
      catch (Exception ex)
      {
        this.ShowException(ex);
      }
    }

    private void DlgBeschlusse_OnClosing(object? sender, CancelEventArgs e)
    {
      // Nothing here cancels closing, so the model is disposed every time this handler runs.
      this._model.Dispose();
    }

    private void BtnDrucken_OnClick(object sender, RoutedEventArgs e)
    {
      try
      {
        // The inner catch shows the error before the outer finally runs, so the wait cursor stays
        // during the message box and is reset after it closes.
        try
        {
          Mouse.OverrideCursor = Cursors.Wait;
          List<Beschluss> beschlusseSortiert = this.GetBeschlusseSortiert();
          if (beschlusseSortiert.Count == 0)
            throw new ApplicationException("Wählen Sie bitte mindestens ein Beschluss zum Drucken!");
          Report report = new ReportManager(Lib.Global.Database).SelectByName("Beschluss-Sammlung", true);
          ReportHelper.ProcessBeschlussSammlung(this, report, false, beschlusseSortiert);
        }
        catch (Exception ex)
        {
          this.ShowException(ex, "Drucken");
        }
      }
      finally
      {
        Mouse.OverrideCursor = null;
      }
    }

    [NotNull]
    private List<Beschluss> GetBeschlusseSortiert()
    {
      List<Beschluss> beschlusseSortiert = new List<Beschluss>();
      if (this.DataGrid?.ViewableRecords != null)
      {
        foreach (DataRecord viewableRecord in this.DataGrid.ViewableRecords)
        {
          if (viewableRecord.IsSelected && viewableRecord.DataItem is Beschluss dataItem)
            beschlusseSortiert.Add(dataItem);
        }
      }
      return beschlusseSortiert;
    }

    private void ShowHelp() => Hilfe.Show(HilfeId.BeschlussSammlung);

    private void DlgBeschlusse_OnKeyDown(object? sender, [NotNull] KeyEventArgs e)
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
