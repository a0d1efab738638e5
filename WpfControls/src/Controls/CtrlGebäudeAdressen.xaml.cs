/*
 * Shows and edits the addresses linked to a building and hands all data work to a view model that
 * the constructor creates and sets as DataContext. The control subscribes to the model's question
 * and exception events, so the model can ask Yes/No/Cancel questions and report errors through
 * message boxes owned by the enclosing window. Callers drive it through LoadData, DataChanged,
 * DataOk and SaveData, and Dispose disposes the model and then unsubscribes. New addresses come
 * from a multi-selection dialog whose static selection event is subscribed only while the dialog
 * call runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter.Events;
using Lib.Events;
using Lib.ViewModels;
using Lib.ViewModels.frmGebäude;
using WpfElements;

namespace WpfControls.Controls {
  public partial class CtrlGebäudeAdressen : UserControl {
    /// <summary>
    /// Holds the building's address list and the selected contact (Kontakt), and is the binding
    /// source for the XAML.
    /// </summary>
    private readonly CtrlGebäudeAdressenViewModel _model;

    public CtrlGebäudeAdressen() {
      this.InitializeComponent();
      this._model = new CtrlGebäudeAdressenViewModel();
      // The handlers attached here are removed in Dispose through RemoveEvents, so both methods
      // must name the same events.
      this.AddEvents(model: this._model);

      this.DataContext = this._model;
    }

    public void Dispose() {
      this._model.Dispose();
      this.RemoveEvents(model: this._model);
    }

    public bool DataChanged() {
      return this._model.DataChanged();
    }

    public bool DataOk() {
      return this._model.DataOk();
    }

    public void LoadData(int? gebäudeId) {
      this._model.LoadData(gebäudeId);
    }

    /// <summary>
    /// The model is saved once, through SaveData_. With mitLoad, data is reloaded only after a
    /// successful save.
    /// </summary>
    public void SaveData(int gebäudeId, bool mitLoad) {
      if(this.SaveData_(gebäudeId))
        if(mitLoad)
          this._model.LoadData(gebäudeId);
    }

    /// <summary>
    /// A failed model save is caught here and shown, so it does not propagate; callers learn of the
    /// failure only from the false return value, which SaveData uses to skip the reload.
    /// </summary>
    private bool SaveData_(int gebäudeId) {
      var ok = true;
      try {
        this._model.SaveData(gebäudeId);
      } catch(Exception ex) {
        this.ShowException(ex: ex, caption: "Fehler beim Speichern des Vorgangs");
        ok = false;
      }
      return ok;
    }

    #region Events

    #region Add & Remove Events

    private void AddEvents(CtrlGebäudeAdressenViewModel model) {
      model.FrageMessage += this.Model_FrageMessage;
      model.ExceptionPassiert += this.Model_ExceptionPassiert;
    }

    private void RemoveEvents(CtrlGebäudeAdressenViewModel model) {
      model.FrageMessage -= this.Model_FrageMessage;
      model.ExceptionPassiert -= this.Model_ExceptionPassiert;
    }

    #endregion Add & Remove Events

    private void Model_ExceptionPassiert(object sender, ExceptionEventArgs e) {
      this.ShowException(ex: e.Exception, caption: "Fehler");
    }

    private void Model_FrageMessage(object sender, FrageEventArgs e) {
      // The model's question is answered with Yes, No or Cancel.
      var result = MessageBoxEx.Show(owner: Window.GetWindow(this),
                                     message: e.Message,
                                     title: e.Header,
                                     buttons: MessageBoxButton.YesNoCancel,
                                     image: MessageBoxImage.Question);

      // The answer goes back as the integer value of MessageBoxResult, so the code that raised the
      // event can read it after the handler returns.
      e.IntResult = (int)result;
    }

    private void BtnAdresseHinzufügen_Click(object sender, RoutedEventArgs e) {
      try {
        // AdresseAusgewählt is static, so the handler is attached only for the dialog call and
        // detached in finally even if the dialog throws; otherwise the static event would keep
        // this control referenced and still call it on later selections.
        AdressauswahlMultiViewModel.AdresseAusgewählt += this.AdresseAusgewählt;
        Forms.DlgAdressAuswahlMulti.ShowMe(owner: Window.GetWindow(this),
                                           ausgenommen: new System.Collections.Generic.List<Lib.Model.Adresse>());
      } catch(Exception ex) {
        this.ShowException(ex: ex, caption: "Fehler");
      } finally {
        AdressauswahlMultiViewModel.AdresseAusgewählt -= this.AdresseAusgewählt;
      }
    }

    private void AdresseAusgewählt(object sender, AusgewählteAdresseEventArgs e) {
      try {
        // AddKontakt's result is written back into the event args to tell the dialog whether the
        // chosen address was accepted.
        e.AdresseErfolgreichAusgewählt = this._model.AddKontakt(e.Adresse.Id);
      } catch(Exception ex) {
        this.ShowException(ex: ex, caption: "Fehler");
      }
    }

    private void BtnAdresseLöschen_Click(object sender, RoutedEventArgs e) {
      try {
        this._model.RemoveKontakt();
      } catch(Exception ex) {
        this.ShowException(ex: ex, caption: "Fehler");
      }
    }

    private void ShowException(Exception ex, string caption = "Fehler") {
      MessageBoxEx.ShowException(owner: Window.GetWindow(this), ex: ex, title: caption);
    }

    private void DataGrid_OnMouseDoubleClick(object sender, MouseButtonEventArgs e) {
      // Runs only when a contact is selected, and opens that contact's address through the main
      // window when the window implements IMainMenu; otherwise nothing happens.
      if(this._model.Kontakt != null) {
        if(Lib.Global.MainWindow is Lib.Interfaces.IMainMenu mainMenu)
          mainMenu.ShowAdresse(this._model.Kontakt.Adresse.Id);
      }
    }

    #endregion Events
  }
}
