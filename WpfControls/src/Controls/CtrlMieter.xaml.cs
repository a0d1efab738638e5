/*
 * Edits the tenant of a flat through a CtrlMieterViewModel that it creates, sets as DataContext
 * and subscribes to for exceptions, yes/no questions and tenant changes. The model's MieterChanged
 * is raised again as this control's own event, so a container can react to it. Callers set the
 * flat or the tenant, use DataChanged, DataOk and SaveData, and start a deletion or a change of
 * tenant, while Dispose unsubscribes and then disposes the model. The button handlers open dialogs
 * for SEPA mandates, deposits, joint tenants and blank-mandate printing, and each shows its own
 * exceptions under its own caption. The constructor and DoMieterWechsel write to Logger and raise
 * its indent level around their work.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter.Events;
using Lib;
using Lib.Annotations;
using Lib.Events;
using Lib.Model;
using Lib.Parameters;
using Lib.Reports.Sepamandate;
using Lib.ViewModels;
using Lib.ViewModels.wohnung;
using WpfControls.Forms;
using WpfControls.Helpers;
using WpfElements;

namespace WpfControls.Controls {
  public partial class CtrlMieter : UserControl, IDisposable {
    /// <summary>
    /// Created once in the constructor and marked never null; every public method forwards to it.
    /// </summary>
    [NotNull] private readonly CtrlMieterViewModel _model;

    #region Constructor

    public CtrlMieter() {
      Logger.Log("CtrlMieter.Constructor()");
      // Log lines written during construction are indented one level deeper, and the level is
      // lowered again before the constructor returns.
      Logger.IndentLevel++;

      this.InitializeComponent();
      this._model = new CtrlMieterViewModel();
      this.DataContext = this._model;
      this.AddEvents();

      Logger.IndentLevel--;
    }

    #endregion Constructor

    /// <summary>
    /// Raised only when the model reports a changed tenant; the null-conditional call makes it a
    /// no-op without subscribers.
    /// </summary>
    public event EventHandler<EventArgs> MieterChanged;

    #region Events

    private void AddEvents() {
      Logger.Log("CtrlMieter.AddEvents()");
      this._model.ExceptionPassiert += this.Model_ExceptionPassiert;
      this._model.FrageMessage += this.Model_FrageMessage;
      this._model.MieterChanged += this.Model_MieterChanged;
    }

    private void RemoveEvents() {
      Logger.Log("CtrlMieter.RemoveEvents()");
      this._model.ExceptionPassiert -= this.Model_ExceptionPassiert;
      this._model.FrageMessage -= this.Model_FrageMessage;
      this._model.MieterChanged -= this.Model_MieterChanged;
    }

    private void Model_MieterChanged(object sender, EventArgs e) {
      // The model's sender is passed on unchanged, so subscribers receive the model rather than
      // this control.
      this.MieterChanged?.Invoke(sender: sender, e: e);
    }

    private void Model_ExceptionPassiert(object sender, [NotNull] ExceptionEventArgs e) {
      this.ShowException(ex: e.Exception, caption: "Fehler");
    }

    private void Model_FrageMessage(object sender, [NotNull] FrageEventArgs e) {
      Logger.Log("CtrlMieter._model_FrageMessage()");
      // Only Yes or No can be chosen, and the MessageBoxResult is returned to the model as an int
      // in IntResult.
      e.IntResult = (int)MessageBoxEx.Show(owner: Window.GetWindow(this), message: e.Message,
                                           title: e.Header, buttons: MessageBoxButton.YesNo,
                                           image: MessageBoxImage.Question);
    }

    #endregion Events

    public void SetWohnung(int? wohnungId) {
      this._model.SetWohnung(wohnungId: wohnungId);
    }

    public void SetMieter(int mieterId) {
      this._model.SetMieter(mieterId: mieterId);
    }

    /// <summary>
    /// Returns null when no tenant is loaded.
    /// </summary>
    public int? GetId() {
      return this._model.Mieter?.Id;
    }

    public bool DataChanged() {
      return this._model.DataChanged();
    }

    public bool DataOk() {
      return this._model.DataOk();
    }

    public void SaveData() {
      this._model.SaveData();
    }

    public void MieterLöschen(bool ausGemeinschaft) {
      // The flag is passed as löschungAusGemeinschaft.
      this._model.DeleteMieter(löschungAusGemeinschaft: ausGemeinschaft);
    }

    public void DoMieterWechsel(int gebäudeId) {
      Logger.Log("CtrlMieter.DoMieterWechsel()");
      Logger.IndentLevel++;

      //Die WohnungId holen
      var wohnungId = this._model.Mieter?.WohnungId ?? 0;

      // With no tenant loaded, 0 is passed as the flat id. The dialog is opened for a tenant
      // change (eigentümerWechsel false), and a null result means the model is not called.
      var param = DlgVertragWechsel.GetVertragwechselParameter(owner: Window.GetWindow(this), eigentümerWechsel: false,
                                                               wohnungId: wohnungId);
      if(param != null) {
        this._model.DoMieterWechsel(par: param, gebäudeId: gebäudeId);
      }

      Logger.IndentLevel--;
      Logger.Log("CtrlMieter.DoMieterWechsel()-Finisch");
    }

    public void Dispose() {
      this.RemoveEvents();
      this._model.Dispose();
    }

    #region Events

    private void SepaMandatsverwaltung(object sender, RoutedEventArgs e) {
      //mandatsverwaltung anzeigen

      try {
        // The dialog opens only when the model reports its data as sufficient for mandate
        // management, and the null check then guards the tenant id.
        if(this._model.DatenFürMandatsverwaltungOk()) {
          if(this._model.Mieter == null) throw new NullReferenceException("_model.Mieter");
          DlgSepaMandate.ShowMe(owner: Window.GetWindow(this), vertragId: this._model.Mieter.Id, istMieter: true);
        }
      }
      catch(Exception ex) {
        this.ShowException(ex: ex, caption: "Mandate verwalten");
      }
    }

    #region Mietergemeinschaft

    private void MietergemeinschaftAdd(object sender, RoutedEventArgs e) {
      try {
        // Joint tenants can only be added to an existing tenant; without one, a hint is shown and
        // the method returns before any dialog opens.
        if(this._model.Mieter == null) {
          var txt =
            "Bitte wählen Sie zunächst einen Mieter aus. Um einen komplett neuen Mieterdatensatz anzulegen, wählen Sie bitte unter Weitere Funktionen den Menüpunkt Neu/Mieter.";
          MessageBoxEx.Show(owner: Window.GetWindow(this), message: txt,
                            title: "Kein Mieter gewählt", buttons: MessageBoxButton.OK,
                            image: MessageBoxImage.Asterisk);
          return;
        }

        // The static selection event is subscribed only for the modal dialog call. The model's
        // current addresses are passed as exclusions, or null when the model has none.
        AdressauswahlViewModel.AdresseAusgewählt += this.AdresseAusgewählt;
        DlgAdressAuswahl.ShowMe(owner: Window.GetWindow(this), ausgenommen: this._model.Adressen?.ToList());
        AdressauswahlViewModel.AdresseAusgewählt -= this.AdresseAusgewählt;
      }
      catch(Exception ex) {
        this.ShowException(ex: ex, caption: "Mieter hinzufügen");
      }
    }

    private void AdresseAusgewählt(object sender, [NotNull] AusgewählteAdresseEventArgs e) {
      // The result of MieterAddAdresse tells the dialog whether the chosen address was added.
      e.AdresseErfolgreichAusgewählt = this._model.MieterAddAdresse(adresseId: e.Adresse.Id);
    }

    private void MietergemeinschaftDelete(object sender, RoutedEventArgs e) {
      try {
        this._model.MieterRemoveAdresse();
      }
      catch(Exception ex) {
        this.ShowException(ex: ex, caption: "Mieter löschen");
      }
    }

    #endregion Mietergemeinschaft

    private void Kautionsdaten_Click(object sender, RoutedEventArgs e) {
      try {
        var mieter = this._model.Mieter;
        if(mieter != null) {
          // The deposit dialog is opened for the selected tenant's id; without a tenant, the
          // thrown exception carries the hint to the catch block, which displays it.
          DlgKautionen.ShowDialog(owner: Window.GetWindow(this), database: Global.Database, mieterId: mieter.Id);
        } else {
          throw new ApplicationException("Bitte wählen Sie zunächst einen Mieter aus!");
        }
      } catch(Exception ex) {
        this.ShowException(ex: ex, caption: "Kautionsdaten");
      }
    }

    private void BlankoMandatDrucken(object sender, RoutedEventArgs e) {
      // The wait cursor is reset in finally, so it is cleared on success, on an early exception
      // and on a report error.
      Mouse.OverrideCursor = Cursors.Wait;
      try {
        if(this._model.Mieter == null)
          throw new ApplicationException("Es ist kein Mieter ausgewählt!");

        // Data for an unfilled SEPA mandate is built from the selected tenant, with istMieter
        // true.
        var reportdata = DataForEmptyMandat.GetData(person: this._model.Mieter, istMieter: true);

        var report = new Lib.Manager.ReportManager(db: Global.Database).SelectByName("SEPA Mandat", true);
        var window = Window.GetWindow(this);
        // The report helper needs an owner window, so a control that is not hosted in a window
        // fails here with a message.
        if(window == null)
          throw new NullReferenceException("window");
        ReportHelper.ProcessBlankoMandat(owner: window, report: report, slaves: reportdata);
      }
      catch(Exception ex) {
        this.ShowException(ex: ex, caption: "Mandat drucken");
      }
      finally {
        Mouse.OverrideCursor = null;
      }
    }

    private void Grid_OnMouseDoubleClick(object sender, MouseButtonEventArgs e) {
      try {
        // Acts only when an address row is selected, and opens it through the main window when
        // that window implements IMainMenu.
        if(this._model.Adresse != null) {
          if(Global.MainWindow is Lib.Interfaces.IMainMenu mainMenu)
            mainMenu.ShowAdresse(adresseId: this._model.Adresse.Id);
        }
      }
      catch(Exception ex) {
        this.ShowException(ex: ex, caption: "Adresse anzeigen");
      }
    }

    #region Helfer

    private void ShowException(Exception ex, string caption = "Fehler") {
      MessageBoxEx.ShowException(owner: Window.GetWindow(this), ex: ex, title: caption);
    }

    #endregion Helfer

    #endregion Events
  }
}
