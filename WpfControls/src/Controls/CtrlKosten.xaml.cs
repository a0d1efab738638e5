/*
 * Manages the list of costs of one income type (EinnahmeArt) for a flat, backed by a view model
 * that is set as DataContext. Callers configure it with Ini and SetWohnungId and then use
 * DataChanged, SaveData, Refresh and GetAktuelleKosten. Adding goes through a dialog that receives
 * the existing entries, and deleting asks for confirmation first. CallMieterhöhungsschreiben
 * prints a rent-increase letter and treats List[0] as the current rent and List[1] as the previous
 * one. Exceptions raised through the model's ExceptionPassiert event and those caught in the
 * button handlers are shown in message boxes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.ViewModels.wohnung;
using WpfElements;

namespace WpfControls.Controls {
  public partial class CtrlKosten : UserControl, IDisposable {
    /// <summary>
    /// Created once in the constructor and used by every member; the attribute marks it as never
    /// null.
    /// </summary>
    [NotNull] private readonly CtrlKostenViewModel _model;

    public CtrlKosten() {
      this.InitializeComponent();
      this._model = new CtrlKostenViewModel();
      this.DataContext = this._model;

      this.AddEvents();
    }

    public void Ini(Database database, EinnahmeArt einnahmeArt) {
      this._model.Ini(database: database, einnahmeArt: einnahmeArt);
    }

    /// <summary>
    /// Events are detached before the model is disposed, the reverse of the constructor's order.
    /// </summary>
    public void Dispose() {
      this.RemoveEvents();
      this._model.Dispose();
    }

    public double GetAktuelleKosten() {
      return this._model.GetAktuelleKosten();
    }

    public void SetWohnungId(int wohnungId) {
      this._model.SetWohnungId(wohnungId);
    }

    public bool DataChanged() {
      return this._model.DataChanged();
    }

    public void SaveData() {
      this._model.SaveData();
    }

    public void Refresh() {
      this._model.Refresh();
    }

    public void CallMieterhöhungsschreiben() {
      try {
        // Stays null on the paths that print a letter or stop quietly; a non-null text is shown as
        // a notice at the end.
        string? txt = null;
        if(this._model.WohnungId.HasValue && this._model.List != null && this._model.List.Count > 0) {
          // Makes the first list entry the selected cost record, whatever row was selected before.
          this._model.Kosten = this._model.List[0];
          if(this._model.List.Count >= 2 && this._model.List[0] != null && this._model.List[1] != null) {
            // Entry 0 supplies the new rent, its effective date and the letter text, and entry 1
            // supplies only the old rent.
            var kostAktuell = this._model.List[0].Original;
            var kostVorher = this._model.List[1].Original;
            // The letter is built only when this dialog for the current record's increase text
            // returns true.
            var ok = Forms.Wohnung.DlgMieterhöhungstext.UpdateMieterhöhung(owner: Window.GetWindow(this),
                                                                    wohnungskosten: kostAktuell);
            if(ok) {
              // Picks the first tenant of the flat whose Von is on or before the new rent's
              // GültigAb and whose Bis is on or after it, i.e. whose tenancy covers the effective
              // date; if none matches, nothing is printed and no notice is shown.
              var mieter = new Lib.Manager.MieterManager(db: Lib.Global.Database)
                .SelectByWohnung(wohnungId: this._model.WohnungId.Value)
                .FirstOrDefault(t => t != null && t.Von <= kostAktuell.GültigAb && t.Bis >= kostAktuell.GültigAb);
              if(mieter != null) {
                // When no writing or consent date is set on the cost record, today's date is used
                // for both.
                var mieterhöhung = new Lib.Model.Mieterhöhung {
                                                                MieterId = mieter.Id,
                                                                Erhöhungsdatum = kostAktuell.GültigAb,
                                                                MieteAlt = kostVorher.Betrag,
                                                                MieteNeu = kostAktuell.Betrag,
                                                                Text = kostAktuell.Mieterhöhungstext,
                                                                DatumSchreiben = kostAktuell.DatumSchreiben ?? DateTime.Today,
                                                                Zustimmungsdatum = kostAktuell.DatumZustimmung ?? DateTime.Today
                                                              };

                // The report helper takes a list, so the single increase is wrapped in one.
                var list = new System.Collections.Generic.List<Lib.Model.Mieterhöhung> { mieterhöhung };

                // The report is looked up by the name "Mieterhöhung", and the true argument is
                // passed as fillFileName.
                var report = new Lib.Manager.ReportManager(db: Lib.Global.Database).SelectByName(reportName: "Mieterhöhung", fillFileName: true);
                Helpers.ReportHelper.MieterhöhungDoWork(owner: Window.GetWindow(this), report: report,
                                                 designMode: false, list: list);
              }
            }
          } else {
            // Reached when the list has only one entry or one of the first two entries is null,
            // since the letter needs the previous rent.
            txt =
              "Beim gewählten Miete-Datensatz handelt es sich um die erste erfasste Miete. Zur Erstellung eines Mieterhöhungsschreibens wird zwingend die Vormiete benötigt, da diese auf dem Schreiben mit ausgegeben wird! \n\nFunktion wird abgebrochen.";
          }
        } else {
          // Reached when no flat id is set or the list is null or empty.
          txt =
            "Es ist kein Miet-Datensatz ausgewählt.Ein Mieterhöhungsschreiben kann nur zu einem ausgewählten Datensatz erstellt werden!";
        }

        if(txt != null)
          MessageBoxEx.Show(owner: Window.GetWindow(this), message: txt,
                            title: "Mieterhöhungsschreiben", buttons: MessageBoxButton.OK,
                            image: MessageBoxImage.Asterisk);
      }
      catch(Exception ex) {
        this.ShowException(ex: ex, caption: "Mieterhöhungsschreiben");
      }
    }

    #region Events

    #region Add & Remove Events

    private void AddEvents() {
      this._model.ExceptionPassiert += this.Model_ExceptionPassiert;
    }

    private void RemoveEvents() {
      this._model.ExceptionPassiert -= this.Model_ExceptionPassiert;
    }

    #endregion Add & Remove Events

    private void Model_ExceptionPassiert(object sender, [NotNull] ExceptionEventArgs e) {
      this.ShowException(ex: e.Exception, caption: "Fehler");
    }

    private void BtnAdd(object sender, RoutedEventArgs e) {
      try {
        this.Add();
      }
      catch(Exception ex) {
        this.ShowException(ex: ex, caption: "Kosten hinzufügen");
      }
    }

    private void Add() {
      // An id of null or 0 is rejected; BtnAdd shows the exception message, which asks the user to
      // save the flat first.
      if(this._model.WohnungId is null or 0)
        throw new ApplicationException("Speichern Sie erst die Wohnung!");

      if(this._model.List == null)
        throw new NullReferenceException("_model.List");

      // ToList hands the dialog a separate list of the existing entries; when the dialog returns
      // null, nothing is added.
      var kosten = Forms.Wohnung.DlgKostenNeu.GetKosten(owner: Window.GetWindow(this), wohnungId: this._model.WohnungId.Value,
                                                 listVorhanden: this._model.List.ToList());
      if(kosten != null)
        this._model.Add(kosten);
    }

    private void BtnDelete(object sender, RoutedEventArgs e) {
      try {
        // The confirmation names the income type, and Remove runs only on Yes.
        var msg = $"Sollen die Kosten aus '{this._model.EinnahmeArt}' wirklich gelöscht werden?";
        var mr = MessageBoxEx.Show(owner: Window.GetWindow(this), message: msg,
                                   title: "Kosten löschen", buttons: MessageBoxButton.YesNo,
                                   image: MessageBoxImage.Question);

        if(mr == MessageBoxResult.Yes)
          this._model.Remove();
      }
      catch(Exception ex) {
        this.ShowException(ex: ex, caption: "Kosten entfernen");
      }
    }

    private void ShowException(Exception ex, string caption = "Fehler") {
      MessageBoxEx.ShowException(owner: Window.GetWindow(this), ex: ex, title: caption);
    }

    #endregion Events
  }
}
