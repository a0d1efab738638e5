using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Ribbon;
using Lib;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Helpers;
using Lib.Interfaces;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels.DataOverview;
using Lib.ViewModels.wohnung;
using Lib.Annotations;
using WpfControls.Elements;
using WpfControls.Forms;
using WpfControls.Helpers;
using WpfElements;
using Global = Lib.Global;

namespace WpfControls.Controls.Overview
{
  /// <summary>
  /// Interaktionslogik für CtrlGebäuden.xaml
  /// </summary>
  // ReSharper disable once RedundantExtendsListEntry
  public partial class CtrlGebäuden : IClickSupport, IDisposable
  {
    /// <summary>
    /// Created once in the constructor and used as DataContext for the whole panel. Dispose hands
    /// its cleanup on to it.
    /// </summary>
    [NotNull]
    private readonly GebäudenViewModel _model;
    /// <summary>
    /// Dieses Event wird gefeuert, wenn der User auf den Schließen-Button drückt.
    /// Der Aufrufer wird damit informiert, dass dieses Control jetzt nicht mehr benötigt wird.
    /// </summary>
    public EventHandler<EventArgs> CloseClick;

    /// <summary>
    /// The wait cursor covers building the view and the first load. The finally resets it even if
    /// loading throws, so it is never left stuck.
    /// </summary>
    public CtrlGebäuden()
    {
      Mouse.OverrideCursor = Cursors.Wait;
      try
      {
        InitializeComponent();
        _model = new GebäudenViewModel();
        // Subscribed before Refresh, so any selection change raised by the first load already
        // reaches Global.GebäudeId.
        _model.SelectedItemChanged += SelectedItemChanged;
        DataContext = _model;
        _model.Refresh(); // muss nach dem Binding aufgerufen werden.
      }
      finally
      {
        // Null hands cursor control back to the individual elements.
        Mouse.OverrideCursor = null;
      }
    }

    /// <summary>
    /// Löst beim Model das OnDispose() aus und ermöglicht es somit, dem Model Aufräumarbeiten vorzunehmen
    /// und sich aus Events auszuklinken.
    /// </summary>
    public void Dispose()
    {
      // Errors during the model's cleanup are shown to the user and not thrown out of Dispose.
      try
      {
        _model.Dispose();
      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
    }

    /// <summary>
    /// Diese Methode wird durch das Event <see cref="GebäudenViewModel.SelectedItemChanged"/> ausgelöst.
    /// Sie hat die Aufgabe, in der globalen Variable <see cref="Lib.Global.GebäudeId"/> den Wert des aktuell
    /// selektierten Gebäudes (ist nicht immer ein Gebäude, sondern teilweise auch eine Wohnung) einzutragen. 
    /// </summary>
    private void SelectedItemChanged(object sender, EventArgs e)
    {
      try
      {
        var gebId = _model.GetSelectedGebäudeId();
        // A null id leaves the previous value in Global.GebäudeId, so clearing the selection does
        // not reset it.
        if (gebId != null)
          Global.GebäudeId = gebId;
      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
    }

    public int? GetSelectedGebäudeId()
    {
      if (_model == null) throw new NullReferenceException("_model");
      return _model.GetSelectedGebäudeId();
    }

    public Wohnung GetSelectedWohnung()
    {
      if (_model == null) throw new NullReferenceException("_model");
      return _model.GetSelectedWohnung();
    }

    public void SetMenü(RibbonTabItem tab)
    {
      MyRibbon?.SetRibbon(tab);
    }

    public void AktivateMenü(bool aktivate)
    {
      if (_model == null) throw new NullReferenceException("_model");
      _model.RibbonVisible = aktivate;
    }

    /// <summary>
    /// Ribbon commands are dispatched by ButtonTool Id. Senders that are not a ButtonTool are
    /// ignored. Unknown Ids go to the main window, so shared commands keep working while this panel
    /// is active.
    /// </summary>
    public void Menü_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (sender is ButtonTool button)
          switch (button.Id)
          {
            case @"Schließen":
              // The ribbon's "Schließen" raises the same CloseClick as the close button.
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
            case @"NewMieter":
              NutzerWechsel(true);
              // Nachher das Tree aktivieren, damit es die Focus-Rahmen (WinXP-Style-Action zeigt) und das Keyboard
              // verfügbar ist.
              VisualHelper.ActivatePane(this);
              break;
            case @"NewEigentümer":
              NutzerWechsel(false);
              // Nachher das Tree aktivieren, damit es die Focus-Rahmen (WinXP-Style-Action zeigt) und das Keyboard
              // verfügbar ist.
              VisualHelper.ActivatePane(this);
              break;
            case @"GebäudenAktivieren":
              DlgGebäudenDeaktivieren.ShowMe(Window.GetWindow(this));
              // Nachher das Tree aktivieren, damit es die Focus-Rahmen (WinXP-Style-Action zeigt) und das Keyboard
              // verfügbar ist.
              VisualHelper.ActivatePane(this);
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
    /// Diese Methode löscht das aktuell selektierte Item.
    /// Selbstverständlich muss vorher bestätigt werden.
    /// Was das bedeutet, ist von dem selektierten Typ (Wohnung oder Gebäude) abhängig. Wird ein
    /// Gebäude gelöscht, gehen automatisch alle Wohnungen dieses Gebäudes mit verloren.
    /// </summary>
    private void Delete()
    {
      // Je nachdem, was alles an Daten gelöscht wird, verschieden fragen.
      var obj = GetSelectedItem();
      // With nothing selected, no question is asked and nothing changes.
      if (obj == null)
        return;

      DeleteObjekt(obj);
    }

    private void Edit()
    {
      var obj = GetSelectedItem();
      if (obj == null)
        return;
      EditObjekt(obj);
    }

    private void DeleteObjekt(object obj)
    {
      // Buildings are deleted through the main window, flats here. An owner or tenant row matches
      // neither branch, so Delete does nothing for it. Without an IMainMenu main window, buildings
      // are not deleted either.
      if (obj is Gebäude geb)
      {
        if (Global.MainWindow is IMainMenu menü)
          menü.DeleteGebäude(geb.Id);
      }
      else if (obj is Wohnung wohn)
        DeleteWohnung(wohn.Id);
    }

    /// <summary>
    /// Mit diesem Kommando werden die Nutzer-Daten der gewählten Wohnung in der gewünschten Form detailliert
    /// angesehen.
    /// istMieter == True: Mieter
    /// istMieter == False: Eigentümer
    /// Das ist nur möglich wenn eine Wohnung gewählt wurde.
    /// </summary>
    private void NutzerWechsel(bool istMieter)
    {
      // The command does nothing unless the main window implements IMainMenu.
      if (Global.MainWindow is IMainMenu menü)
      {
        var gebId = GetSelectedGebäudeId();
        var wohnung = GetSelectedWohnung();
        var wohnId = wohnung?.Id;
        // Es wird nicht auf "wohnId == null" getestet, weil die Reaktion des MainMenu auch 
        // beim wohnId == 0 dieselbe ist. 
        // Nur, wenn eine bestehende Wohnung selektiert ist, wird der Dialog angezeigt, sonst nicht.
        var eigentümerTyp = istMieter ? WohnungauswahlTyp.Mieterwechselassistent : WohnungauswahlTyp.Eigentümerwechselassistent;
        menü.Nutzerwechsel(istMieter, gebId, wohnId, eigentümerTyp);
      }
    }


    /// <summary>
    /// Owners and tenants open their flat on the matching tab, with their own Id passed along. Any
    /// other type throws, and the caller's catch shows the error.
    /// </summary>
    private void EditObjekt([NotNull] object obj)
    {
      if (Global.MainWindow is IMainMenu menü)
      {
        if (obj is Gebäude geb)
          menü.ShowGebäude(geb.Id);
        else if (obj is Wohnung wg)
          menü.ShowWohnung(wg.Id, WohnungTabs.Wohnung, null);
        else if (obj is Eigentümer eigentümer)
          menü.ShowWohnung(eigentümer.WohnungId, WohnungTabs.Eigentümer, eigentümer.Id);
        else if (obj is Mieter mieter)
          menü.ShowWohnung(mieter.WohnungId, WohnungTabs.Mieter, mieter.Id);
        else
          throw new ApplicationException($"Der Typ '{obj.GetType()}' ist nicht vorgesehen!");
      }
    }

    /// <summary>
    /// Die Wohnung wird gelöscht. Bevor das passiert, wird aber nachgefragt.
    /// </summary>
    /// <param name="wohnungId">Die Id der Wohnung, welche zu löschen ist (Id muss grösser 0 sein!)</param>
    private void DeleteWohnung(int wohnungId)
    {
      // Order matters: permission check first, then load, then the question. The user is only
      // asked about a flat that may be deleted and does exist.
      Database db = Global.Database;
      // Das Löschen der Wohnung darf nur passieren, wenn keine Nebenkostenabrechnung vorhanden ist.
      var allowed = WohnungenHelper.WohnungLöschenErlaubt(db, wohnungId);
      // Not allowed: returns without asking and without changing anything.
      if (!allowed)
        return;

      // Sicherheitsfrage
      // ReSharper disable once StringLiteralTypo
      var frage = "Beim Löschen einer Wohnung gehen alle zugehörigen Daten wie z. B. Eigentümer, Mieter, " +
                  "Verbrauchsdaten, usw. verloren.\n\n";
      var manager = new WohnungenManager(db);
      var wohnung1 = manager.Select(wohnungId);
      if (wohnung1 == null)
        throw new Exception($"Wohnung mit der Id={wohnungId} ist in der Datenbank nicht gefunden!");


      var result = MessageBoxEx.Show(Window.GetWindow(this), frage, "Wohnung löschen", MessageBoxButton.YesNo,
        MessageBoxImage.Question);
      if (result != MessageBoxResult.Yes)
        return;

      // Deletion is an Update with EditState.Deleted rather than a separate delete call.
      wohnung1.EditState = EditState.Deleted;
      manager.Update(wohnung1);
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

    /// <summary>
    /// Maps the selected grid row to the model object behind it. Building, flat and user rows
    /// return their Original, and no selection returns null. Any other row type throws.
    /// </summary>
    private object GetSelectedItem()
    {
      if (_model == null) throw new NullReferenceException("_model");

      object obj = null;
      var item = _model.SelectedItem;
      switch (item)
      {
        case null: return null;
        case GebäudeWohnungen gebäude:
          obj = gebäude.Original;
          break;
        case WohnungOverview wohnung:
          obj = wohnung.Original;
          break;
        case Nutzer nutzer:
          obj = nutzer.Original;
          break;
        default:
          throw new ApplicationException("Objekt ist unbekannt!");
      }

      return obj;
    }


    #region Eventhandler vom Schliessen- und Export-Button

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

    #endregion

    private void ShowHelp()
    {
      Hilfe.Show(HilfeId.Gebäude);
    }

    private void CtrlGebäuden_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
    {
      if (e.Key != Key.F1)
        return;

      // Marked handled so F1 is not processed again further up the element tree.
      e.Handled = true;
      ShowHelp();
    }

    // Lokale Methoden
    private void ShowException(Exception ex, string caption = "Fehler")
    {
      // The owner is the window hosting this control. Window.GetWindow returns null if the control
      // is not inside a window.
      MessageBoxEx.ShowException(Window.GetWindow(this), ex, caption);
    }
  }
}
