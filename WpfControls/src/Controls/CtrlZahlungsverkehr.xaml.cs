/*
 * Runs the payment-traffic screen on top of a ZahlungsverkehrViewModel. The constructor creates
 * the view model, wires its events and those of the bank-statement child control, and sets the
 * view model as the data context. The view model then drives the UI by raising events for
 * questions, info texts, exceptions, progress, busy state and report requests, and this control
 * answers them with message boxes, a progress window, cursor changes and report runs. Button
 * handlers check the current building, bank account or invoice, ask for confirmation where needed,
 * and call into the view model. Dispose unsubscribes everything AddEvents attached and disposes
 * the view model and the bank-statement control.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Lib;
using Lib.Annotations;
using Lib.Events;
using Lib.Interfaces;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;
using Lib.ViewModels.frmPayments;
using Lib.ViewModels.frmZahlunsverkehr;
using WpfControls.Forms;
using WpfControls.Forms.Kontoauszug;
using WpfControls.Helpers;
using WpfControls.Windows;
using WpfElements;
using Logger = Lib.Logger;

namespace WpfControls.Controls
{
    /// <summary>
    /// Interaktionslogik für CtrlZahlungsverkehr.xaml
    /// </summary>
    public partial class CtrlZahlungsverkehr : IDisposable, IEditableData
    {
        /// <summary>
        /// Public delegate field that the close button and Close invoke, so the host can remove
        /// this control.
        /// </summary>
        public EventHandler<EventArgs> CloseClick;
        /// <summary>
        /// Created once in the constructor. Every handler and every public method reads through
        /// this instance.
        /// </summary>
        [NotNull] private readonly ZahlungsverkehrViewModel _model;
        /// <summary>
        /// The one progress window owned by this control. Progress replaces it on each new start
        /// message, so at most one is open through this field.
        /// </summary>
        private WinProgress _winProgress;

        #region Constructors

        public CtrlZahlungsverkehr()
        {
            // The wait cursor covers XAML loading and view-model construction. The finally block
            // resets it even if either of them throws.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                InitializeComponent();

                _model = new ZahlungsverkehrViewModel();
                // Each subscription made here is undone only in RemoveEvents, so Dispose must run
                // to release them.
                AddEvents();

                DataContext = _model;

                // All four grids share one handler that expands every record whenever a grid's
                // record collection changes, so child rows show without a click.
                MyGridEbanking.Records.CollectionChanged += Records_CollectionChanged;
                MyGridLastschriften.Records.CollectionChanged += Records_CollectionChanged;
                MyGridRechnungen.Records.CollectionChanged += Records_CollectionChanged;
                MyGridÜberweisungen.Records.CollectionChanged += Records_CollectionChanged;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Walks the whole collection on each change, not just the new items. A grid with 50
        /// records therefore sets IsExpanded 50 times per change. A sender that is not a
        /// DataRecordCollection is ignored.
        /// </summary>
        private void Records_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (sender is DataRecordCollection col)
            {
                foreach (DataRecord record in col)
                {
                    record.IsExpanded = true;
                }
            }
        }

        #endregion Constructors

        #region Other

        /// <summary>
        /// Aktiviert eines der Tabs
        /// </summary>
        public void AktviereTab(ZahlungsverkehrTabs tab)
        {
            _model.AktiviereTab(tab);
        }

        /// <summary>
        /// Wechselt zum Zahlungsverkehr-Tab, initialisiert das entsprechende Gebäude
        /// </summary>
        public void IniOrAktiviereGebäude(int? gebäudeId)
        {
            _model.IniOrAktiviereGebäude(gebäudeId);
        }

        /// <summary>
        /// Gibt die Id des aktiven Gebäudes zurück
        /// </summary>
        public int GetGebäudeId()
        {
            return _model.Gebäude.Id;
        }

        /// <summary>
        /// Gibt den aktuell selektierten Tab zurück.
        /// </summary>
        public int GetTabIndex()
        {
            // Casts the ZahlungsverkehrTabs value to its underlying integer.
            return (int)_model.SelectedTab;
        }

        #endregion

        #region Events

        #region Events für Dispose

        /// <summary>
        /// Aufräumen bei Schließen des Controls
        /// </summary>
        public void Dispose()
        {
            // All cleanup lives in RemoveEvents. That includes detaching handlers and disposing
            // the view model and the bank-statement control.
            RemoveEvents();
        }

        #endregion Events für dispose

        #region Constructor-Events

        /// <summary>
        /// Called once from the constructor. Each += here has a matching -= in RemoveEvents, so a
        /// new subscription needs both lines to avoid keeping this control alive through the
        /// publisher.
        /// </summary>
        private void AddEvents()
        {
            _model.ExceptionPassiert += Model_ExceptionPassiert;
            _model.BankkontoChangedEvent += BankkontoChangedEvent;
            _model.FrageMessage += ModelOnFrageMessage;
            _model.InfoMessage += InfoMessage;
            _model.CreateHomebankingReport += CreateHomebankingReport;
            _model.CreatePrenotifikationReport += CreatePrenotifikationReport;
            _model.Progress += Progress;
            _model.ShowBusy += ShowBusy;
            _model.CloseBusy += CloseBusy;

            MyCtrlBankauszüge.Buchen += MyCtrlBankauszüge_Buchen;
            MyCtrlBankauszüge.DoImport += MyCtrlBankauszüge_DoImport;
            MyCtrlBankauszüge.DoSammelImport += MyCtrlBankauszüge_DoSammelImport;

            Payment.ExceptionAusgeben += ExceptionAusgeben;
        }

        #endregion Constructor-Events

        #region Dispose-Events

        private void RemoveEvents()
        {
            _model.ExceptionPassiert -= Model_ExceptionPassiert;
            _model.BankkontoChangedEvent -= BankkontoChangedEvent;
            _model.FrageMessage -= ModelOnFrageMessage;
            _model.InfoMessage -= InfoMessage;
            _model.CreateHomebankingReport -= CreateHomebankingReport;
            _model.CreatePrenotifikationReport -= CreatePrenotifikationReport;
            _model.Progress -= Progress;
            _model.ShowBusy -= ShowBusy;
            _model.CloseBusy -= CloseBusy;
            // The view model is disposed only after its handlers are detached, so its teardown
            // cannot call back into this control.
            _model.Dispose();

            MyCtrlBankauszüge.Buchen -= MyCtrlBankauszüge_Buchen;
            MyCtrlBankauszüge.DoImport -= MyCtrlBankauszüge_DoImport;
            MyCtrlBankauszüge.DoSammelImport -= MyCtrlBankauszüge_DoSammelImport;

            Payment.ExceptionAusgeben -= ExceptionAusgeben;

            // The child control is disposed last, after its three events are detached.
            MyCtrlBankauszüge.Dispose();
        }

        #endregion Dispose-Events

        #region globale Events

        /// <summary>
        /// Zeigt Exception aus frmCtrlPayment an.
        /// </summary>
        private void ExceptionAusgeben(object sender, [NotNull] FrageEventArgs e)
        {
            // Shown with the Hand (error) icon and only an OK button, because it reports a failure
            // and asks no question.
            MessageBoxEx.Show(Window.GetWindow(this), e.Message, e.Header, MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// Erstellt Prenotification-Report
        /// </summary>
        private void CreatePrenotifikationReport(object sender, ObjectEventArgs e)
        {
            // The pattern match ignores null args and any payload that is not a List of
            // SepaPrenotification, with no message.
            if (e?.Object is List<SepaPrenotification> sepaPrenotificationList)
            {
                try
                {
                    // The report definition is looked up by its display name in the global
                    // database.
                    Report report = new ReportManager(Global.Database).SelectByName("SEPA Prenotification", true);
                    // Window.GetWindow returns null when the control is not hosted in a window.
                    // The throw then leads into the catch below, which shows the error.
                    ReportHelper.SepaprenotificationDoWork(Window.GetWindow(this) ?? throw new NullReferenceException(nameof(Window)), report, false, sepaPrenotificationList);
                }
                catch (Exception ex)
                {
                    ShowException(ex, "SEPA Prenotification");
                }
            }
        }

        private void CreateHomebankingReport(object sender, EventArgs e)
        {
            // Logger is an alias for Lib.Logger, so both spellings write to the same log.
            Lib.Logger.Log("CtrlZahlungsverkehr.CreateHomebankingReport()");
            // The indent level is raised for nested log lines. It is lowered after the try/catch,
            // so the indentation is restored even when the report fails.
            Logger.IndentLevel++;
            try
            {
                Report report = new ReportManager(Global.Database).SelectByName("Homebanking Auftragsübersicht", true);
                // The list is taken from the view model at the moment the event is handled, not
                // when the event was raised.
                ReportHelper.HomebankingDoWork(Window.GetWindow(this) ?? throw new NullReferenceException(nameof(Window)), report, false, _model.GetZahlungsverkehrList());

            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
            
            Logger.IndentLevel--;
            Lib.Logger.Log("CtrlZahlungsverkehr.CreateHomebankingReport()-finisch");

        }

        private void InfoMessage(object sender, [NotNull] StringEventArgs e)
        {
            MessageBoxEx.Show(Window.GetWindow(this), e.String);
        }

        private void ModelOnFrageMessage(object sender, [NotNull] FrageEventArgs e)
        {
            var res = MessageBoxEx.Show(Window.GetWindow(this), e.Message, e.Header, MessageBoxButton.YesNo, MessageBoxImage.Question);
            // The answer is written back into the event args. The view model raises FrageMessage
            // synchronously and reads IntResult (a MessageBoxResult cast to int) once this handler
            // returns.
            e.IntResult = (int) res;
        }

        private void Progress(object sender, [NotNull] HbciProgress e)
        {
            try
            {
                // A true flag starts a step: any open progress window is closed and replaced, so
                // only the latest message is shown. A false flag clears the cursor and closes the
                // window.
                if (e.Progress)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    if (_winProgress != null)
                    {
                        _winProgress.Close();
                        _winProgress = null;
                    }

                    _winProgress = new WinProgress();
                    _winProgress.ProgressMeldung(e.Message);
                    _winProgress.Show();
                }
                else
                {
                    Mouse.OverrideCursor = null;
                    _winProgress?.Close();
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Counterpart of ShowBusy. The view model raises the pair around its work to toggle the
        /// wait cursor.
        /// </summary>
        private void CloseBusy(object sender, EventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        private void ShowBusy(object sender, EventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
        }

        private void BankkontoChangedEvent(object sender, EventArgs e)
        {
            try
            {
                // With no account selected, the bank-statement control keeps whatever account it
                // had before.
                if (_model.Bankkonto != null)
                {
                    MyCtrlBankauszüge.SetBankkonto(_model.Bankkonto.Id);
                }

            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        #endregion globale Events

        #region MyCtrlBankauszüge-Events

        /// <summary>
        /// Führt Sammelimport aus
        /// </summary>
        private void MyCtrlBankauszüge_DoSammelImport(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    // Only global SEPA-capable accounts that are also flagged for online banking
                    // count. Null entries are filtered out before the flag is read.
                    var bankkonten = new BankkontenManager(Global.Database).SelectGlobaleSepafähige()
                        .FindAll(x => x != null && x.Onlinebanking);
                    if (bankkonten.Count == 0)
                    {
                        var s = "Es sind keine HBCI-fähigen Bankkonten vorhanden.\nSie müssen zunächst Bankkonten als HBCI-fähig definieren.";
                        MessageBoxEx.Show(Window.GetWindow(this), s,"Sammelimport", MessageBoxButton.OK, MessageBoxImage.Asterisk); 
                        return;
                    }

                    // If no account is marked for batch import, the user is offered the
                    // account-selection dialog. Whatever the answer, execution goes on to the item
                    // dialog below.
                    if (bankkonten.FindAll(x => x != null && x.Sammelimport).Count == 0)
                    {
                        var s = "Es sind keine Konten für den Sammelabruf definiert.\nMöchten Sie nun Konten zu dieser Funktion hinzufügen?";
                        var result = MessageBoxEx.Show(Window.GetWindow(this), s, "Hinweis", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                        if (result == MessageBoxResult.Yes)
                        {
                            DlgSammelImportKonten.ShowMe(Window.GetWindow(this), false );
                        }
                    }

                    // Passes null where DoImport passes the account from its event args.
                    var _ = DlgSammelImport.GetSammelimportItems(Window.GetWindow(this), Global.Database, null);
                    // A cancelled or empty selection returns without importing. The outer finally
                    // still resets the cursor.
                    if(_ == null || _.Count == 0) return;
                    _model.DoSammelImport(_);

                }
                catch (Exception ex)
                {
                    ShowException(ex);
                }
            }
            finally
            {
                // Runs on every exit path, including the early returns above.
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Führt Import aus
        /// </summary>
        private void MyCtrlBankauszüge_DoImport(object sender, [NotNull] BankkontoEventArgs e)
        {
            try
            {
                try
                {
                    // The wait cursor is set before the dialog opens. The outer finally clears it
                    // on every path.
                    Mouse.OverrideCursor = Cursors.Wait;
                    var _ = DlgSammelImport.GetSammelimportItems(Window.GetWindow(this), Global.Database,e.Bankkonto);
                    if (_ == null || _.Count == 0) return;
                    _model.DoSammelImport(_);
                }
                catch (Exception ex)
                {
                    ShowException(ex);
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Führt den Dialog winBuchungen aus
        /// </summary>
        private void MyCtrlBankauszüge_Buchen(object sender, [NotNull] KontoauszugpositionEventArgs e)
        {
            try
            {
                // Acts only when the sender is a Window, which becomes the owner of the bookings
                // dialog. Any other sender is ignored.
                if (sender is Window winKontoauszug)
                {
                    try
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        var win = new WinBuchungen(null) {Owner = winKontoauszug};
                            
                        // Gebäude may be null here, in which case a null building id is passed
                        // along with the selected statement position.
                        win.SetAccountStatement(_model.Gebäude?.Id, e.KontoauszugPosition);
                        win.ShowDialog();
                    }
                    finally
                    {
                        Mouse.OverrideCursor = null;
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        #endregion MyCtrlBankauszüge-Events

        #region ViewModel-Events

        /// <summary>
        /// Zeigt eine Exception im ViewModel an
        /// </summary>
        private void Model_ExceptionPassiert(object sender, [NotNull] ExceptionEventArgs e)
        {
            ShowException(e.Exception);
        }

        /// <summary>
        /// Öffnet Dialog zur Erfassung einer neuen Rechnung
        /// </summary>
        private void BtnNeueRechnung_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no building selected, the click does nothing and shows no message.
                if(_model.Gebäude != null)
                {
                    // Throwing ApplicationException sends the message through the catch below,
                    // which shows it under the caption "Neue Rechnung".
                    if (_model.Bankkonto == null)
                    {
                        string s = "Es sind keine HBCI-fähigen Bankkonten vorhanden.\nSie müssen zunächst Bankkonten als HBCI-fähig definieren.";
                        throw new ApplicationException(s);
                    }
                    DlgRechnung.ShowMe(Window.GetWindow(this), _model.Gebäude, null);
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Neue Rechnung");
            }
        }

        /// <summary>
        /// Rechnung löschen
        /// </summary>
        private void BtnRechnungLöschen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Rechnung aktiveRechnung = _model.GetAktiveRechnung();
                if (aktiveRechnung == null)
                {
                    throw new ApplicationException("Bitte wählen Sie zuerst eine Rechnung aus!");
                }

                // ":c" formats the amount as currency for the current culture. For example, 12.5
                // under de-DE reads "12,50 €".
                var result = MessageBoxEx.Show(Window.GetWindow(this),
                    $"Möchten Sie die Rechnung mit dem Betrag={aktiveRechnung.Betrag:c} für den Empfänger '{aktiveRechnung.Empfänger}' wirklich löschen?", "Rechnung löschen", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    _model.RechnungLöschen();
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }


        /// <summary>
        /// Öffnet Dialog zur Bearbeitung der aktiven Rechnung
        /// </summary>
        private void BtnRechnungBearbeiten_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Rechnung aktiveRechnung = _model.GetAktiveRechnung();
                if (aktiveRechnung == null)
                {
                    throw new ApplicationException("Bitte wählen Sie zuerst eine Rechnung aus!");
                }

                if (_model.Gebäude == null)
                {
                    throw new ApplicationException("Bitte wählen Sie zuerst ein Gebäude aus!");
                }
                DlgRechnung.ShowMe(Window.GetWindow(this), _model.Gebäude, aktiveRechnung.Id);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Rechnung bearbeiten");
            }
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            CloseClick?.Invoke(this, EventArgs.Empty);
        }

        private void BtnFälligkeitAnpassen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Asks before changing the due dates of direct debits. Only a Yes answer reaches
                // the view model.
                var s = "Alle Lastschriften, deren Fälligkeitsdatum nicht mehr eingehalten werden kann, " +
                "werden nun auf das nächstmögliche Fälligkeitsdatum gesetzt.\n\nMöchten Sie fortfahren?";
                var res = MessageBoxEx.Show(Window.GetWindow(this), s, "Fälligkeit anpassen",
                    MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
                if (res == MessageBoxResult.Yes)
                {
                    // The wait cursor is set only after the confirmation, so the question box
                    // shows the normal cursor. The finally block resets it on every path.
                    Mouse.OverrideCursor = Cursors.Wait;
                    _model.FälligkeitAnpassen();
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Alle Datensätze markieren
        /// </summary>
        private void BtnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                _model.SelectAll();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Führt OnlineBanking aus
        /// </summary>
        private void BtnOnlineBanking_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any flavour other than Plus shows DlgPlusOnly for this feature instead of
                // starting online banking.
                if (Global.AppSettings.Flavour != Flavour.Plus)
                {
                    DlgPlusOnly.ShowMe(Window.GetWindow(this), "Online-Banking über HBCI");
                }
                else
                {
                    OnlineBanking();
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Online Banking");
            }
        }

        /// <summary>
        /// Async void, so exceptions raised after the await never reach the caller's catch. This
        /// try/catch is what reports them. The catch in BtnOnlineBanking_Click only sees failures
        /// thrown before the first await.
        /// </summary>
        private async void OnlineBanking()
        {
            try
            {
                await _model.OnlineBanking();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Online Banking");
            }
        }

        /// <summary>
        /// Führt Xml-Erstellung aus
        /// </summary>
        private void BtnXml_Click(object sender, RoutedEventArgs e)
        {
            Lib.Logger.Log("CtrlZahlungsverkehr.BtnXml_Click()");
            Logger.IndentLevel++;
            try
            {
                // Collects the pending direct debits and transfers into one Transfer object.
                // Nothing else runs if EsGibtAufträge is false.
                ZahlungsverkehrViewModel.Transfer einzeleinzug = _model.AufträgeErzeugenSepa();
                if (einzeleinzug.EsGibtAufträge)
                {
                    Logger.Log($@"Lastschriften:{einzeleinzug.Lastschriften.Count}, Überweisungen:{einzeleinzug.Überweisungen.Count}");
                    // The options dialog is told which kinds of orders exist and whether payments
                    // are booked on success by default. It returns null on cancel, which ends the
                    // handler.
                    Lib.Optionen.DtaOptionen optionen = DlgDtaOptionen.GetOptionen(Window.GetWindow(this), einzeleinzug.Lastschriften.Count > 0, einzeleinzug.Überweisungen.Count > 0, _model.ZahlungenBeiErfolgBuchen);
                    if (optionen != null)
                    {
                        bool erfolg = _model.XmlErzeugen(optionen, einzeleinzug);

                        if (erfolg)
                        {
                            MessageBoxEx.Show(Window.GetWindow(this), "Die XML-Datei(en) wurden erfolgreich erstellt. Falls gewünscht wurden ebenfalls entsprechende Begleitdokumente erstellt. Sie finden sie am gewählten Ablageort.", "Erfolgreich", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                            // Payments are marked and booked only if the user chose to book direct
                            // debits or transfers in the options.
                            if (optionen.VerbucheLastschriften || optionen.VerbucheUeberweisungen)
                            {
                                _model.MarkierenUndVerbuchen(einzeleinzug, optionen);
                            }
                                
                            // Runs after any booking, for the direct debits of this transfer. The
                            // e-banking list is then refilled to show the new state.
                            _model.CreateMyPrenotificationReport(einzeleinzug.Lastschriften);

                            _model.FillEbankingListe();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Xml erzeugen");
            }
            // Lowered after the try/catch, so the log indentation is restored even when generation
            // fails.
            Logger.IndentLevel--;
            Lib.Logger.Log("CtrlZahlungsverkehr.BtnXml_Click()-finish");
        }

        #endregion ViewModel-Events

        #endregion Events

        #region Interface IEditableData - Implementation aus UserControl übernehmen

        public bool DataChanged()
        {
            // Reports no unsaved changes, so a host that checks this before closing never asks the
            // user.
            return false;
        }

        public bool CanClose()
        {
            return true;
        }

        public void Close()
        {
            try
            {
                // Close only raises CloseClick. Any exception from the host's handler is shown
                // instead of rethrown.
                CloseClick?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

       /// <summary>
       /// Nothing is buffered in this control, so saving always reports success.
       /// </summary>
       public bool SaveData()
        {
            return true;
        }

        public void CloseOhneFrage()
        {
            // Identical to Close, because there is never a question to skip.
            Close();
        }

        #endregion Interface IEditableData

        /// <summary>
        /// Caption the host uses for this control.
        /// </summary>
        public string Text => "Zahlunsverkehr";

        #region Hilfe

        private void BtnHilfe_OnClick(object sender, RoutedEventArgs e)
        {
            ShowHelp();
        }

        /// <summary>
        /// Hilfe ausführen
        /// </summary>
        private void ShowHelp()
        {
            // The help topic id comes from the view model, so it can depend on the active tab or
            // state.
            Hilfe.Show(_model.GetHilfeId());
        }

        /// <summary>
        /// Hilfe ausführen bei Taste F1
        /// </summary>
        private void Ctrl_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // Marking the key handled stops F1 from routing further, so outer elements do not
                // open their own help as well.
                e.Handled = true;
                ShowHelp();
            }
        }

        #endregion Hilfe

        #region helper
        /// <summary>
        /// Every error display in this control goes through here. The caption defaults to "Fehler"
        /// when the caller gives none.
        /// </summary>
        private void ShowException(Exception ex, string caption = "Fehler")
        {
            MessageBoxEx.ShowException(Window.GetWindow(this), ex, caption);
        }
        #endregion helper
    }
}
