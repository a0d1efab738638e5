using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Ribbon;
using Lib;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Interfaces;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels.DataOverview;
using WpfControls.Forms;
using WpfControls.Helpers;
using WpfElements;

namespace WpfControls.Controls.Overview
{
  /// <summary>
  /// Interaktionslogik für CtrlSepaMandate.xaml
  /// </summary>
  // ReSharper disable once RedundantExtendsListEntry
  public partial class CtrlSepaMandate : IClickSupport, IDisposable
  {
    /// <summary>
    /// Created once in the constructor and used as DataContext. Dispose hands its cleanup on to it.
    /// </summary>
    [NotNull]
    private readonly SepamandateViewModel _model;
    /// <summary>
    /// Dieses Event wird gefeuert, wenn der User auf den Schließen-Button drückt.
    /// Der Aufrufer wird damit informiert, dass dieses Control jetzt nicht mehr benötigt wird.
    /// </summary>
    public EventHandler<EventArgs> CloseClick;

    /// <summary>
    /// The finally resets the wait cursor even if the first load throws.
    /// </summary>
    public CtrlSepaMandate()
    {
      Mouse.OverrideCursor = Cursors.Wait;
      try
      {
        InitializeComponent();
        _model = new SepamandateViewModel();
        DataContext = _model;
        _model.Refresh(); // muss nach dem Binding aufgerufen werden.
      }
      finally
      {
        Mouse.OverrideCursor = null;
      }
    }

    /// <summary>
    /// Löst beim Model das OnDispose() aus und ermöglicht es somit, dem Model Aufräumarbeiten vorzunehmen
    /// und sich aus Events auszuklinken.
    /// </summary>
    public void Dispose()
    {
      try
      {
        // Cleanup errors are shown to the user instead of leaving Dispose.
        _model.Dispose();
      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
    }

    public void SetMenü(RibbonTabItem tab)
    {
      MyRibbon?.SetRibbon(tab);
    }

    public void AktivateMenü(bool aktivate)
    {
      _model.RibbonVisible = aktivate;
    }

    public void Menü_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // Only "Schließen", "Delete" and "Edit" are handled here. Every other ButtonTool Id is
        // forwarded to the main window.
        if (sender is ButtonTool button)
          switch (button.Id)
          {
            case @"Schließen":
              CloseClick?.Invoke(this, EventArgs.Empty);
              break;
            case @"Delete":
              Delete();
              // Nachher das Tree aktivieren, damit es die Focus-Rahmen (WinXP-Style-Action zeigt) und das Keyboard
              // verfügbar ist.
              VisualHelper.ActivatePane(this);
              break;
            case @"Edit":
              Edit();
              break;
            default:
              (Global.MainWindow as IClickSupport)?.Menü_Click(sender, e);
              break;
          }
      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
    }


    /// <summary>
    /// Diese Methode löscht das aktuell selektierte Mandat.
    /// Selbstverständlich muss vorher bestätigt werden.
    /// </summary>
    private void Delete()
    {
      var mandat = GetSelectedMandat();
      // With no mandate selected, nothing happens and no question is asked.
      if (mandat != null)
        DeleteSepaMandat(mandat.Id);
    }

    private void Edit()
    {
      var mandat = GetSelectedMandat();
      if (mandat != null)
        DlgSepaMandate.ShowMe(Window.GetWindow(this), mandat.Id);
    }

    /// <summary>
    /// Das SepaMandat wird gelöscht. Bevor das passiert, wird aber nachgefragt.
    /// </summary>
    /// <param name="sepamandatId">Id des SepaMandates</param>
    private void DeleteSepaMandat(int sepamandatId)
    {
      // The mandate is reloaded by Id, so IsDeleteable and Status come from the database and not
      // from the row shown in the grid.
      Database db = Global.Database;
      var manager = new SepamandateManager(db);
      var mandat = manager.Select(sepamandatId);
      if (mandat == null)
        throw new Exception($"SepaMandat mit Id={sepamandatId} wurde in der Datenbank nicht gefunden!");
      // Only deletable mandates get the confirmation question. Any other mandate gets a message
      // naming its status and stays unchanged.
      if (mandat.IsDeleteable)
      {
        var result = MessageBoxEx.Show(Window.GetWindow(this), "Wollen Sie dieses Mandat wirklich löschen?",
          "Mandat löschen", MessageBoxButton.YesNo);
        if (result != MessageBoxResult.Yes)
          return;

        // Deletion is an Update with EditState.Deleted.
        mandat.EditState = EditState.Deleted;
        manager.Update(mandat);
      }
      else
        MessageBoxEx.Show(Window.GetWindow(this),
          $"Dieses SEPA-Mandat hat den Status '{mandat.Status}' und darf deswegen nicht gelöscht werden.",
          "Mandat löschen");
    }


    private SepaMandat GetSelectedMandat()
    {
      if (_model == null) throw new NullReferenceException("_model");

      var item = _model.SelectedItem;
      if (item == null)
        return null;

      // The SepaMandat behind the selected row; null when nothing is selected.
      return item.Original;
    }

    private void DataGrid_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      try
      {
        Edit();
      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
    }

    #region Eventhandler vom Schliessen- und Export-Button

    private void BtnExport_OnClick(object sender, RoutedEventArgs e)
    {
      try
      {
        ExcelExportHelper.ExportGrid(DataGrid);
      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
    }

    /// <summary>
    /// Wenn der CloseClick gefeuert wird, kann der aufrufende Fenster-Container dieses Control
    /// als nicht benötigt ansehen und schliessen.
    /// </summary>
    private void BtnClose_OnClick(object sender, RoutedEventArgs e)
    {
      try
      {
        CloseClick?.Invoke(this, EventArgs.Empty);
      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
    }

    #endregion

    // Lokale Methoden
    private void ShowException(Exception ex, string caption = "Fehler")
    {
      MessageBoxEx.ShowException(Window.GetWindow(this), ex, caption);
    }

    private void ShowHelp()
    {
      Hilfe.Show(HilfeId.SepaMandate);
    }

    private void CtrlSepaMandate_OnKeyUp(object sender, KeyEventArgs e)
    {
      if (e.Key != Key.F1)
        return;

      // Marked handled so F1 is not processed again further up the element tree.
      e.Handled = true;
      ShowHelp();
    }
  }
}
