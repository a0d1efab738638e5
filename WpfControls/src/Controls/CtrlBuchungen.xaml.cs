/*
 * Hosts the bookings view: a WPF user control that creates a BuchungenViewModel, binds it as
 * DataContext and turns the model's requests and the user's ribbon and button clicks into modal
 * dialogs and database updates. The constructor subscribes to five model events (questions,
 * existing claims, exceptions, help ids, dunning fee), and Dispose removes them before disposing
 * the model. The model raises these while it works, and the handlers write the user's answers back
 * into the event args. Ribbon commands are dispatched by button Id, and Ids this control does not
 * know are passed on to the main window. Most handlers catch exceptions and show them in a message
 * box, so an error leaves the view open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.DataPresenter;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.Events;
using Lib.Interfaces;
using Lib.Manager;
using Lib.Model;
using Lib.Tasks;
using Lib.ViewModels;
using Lib.ViewModels.frmBooking;
using Lib.ViewModels.frmBuchungen;
using WpfControls.Forms;
using WpfControls.Forms.Buchungen;
using WpfControls.Helpers;
using WpfElements;
using Cursors = System.Windows.Input.Cursors;
using Hilfe = WpfControls.Hilfe;

namespace WpfControls.Controls
{
    /// <summary>
    /// Interaktionslogik für CtrlBuchungen.xaml
    /// </summary>
    public partial class CtrlBuchungen : UserControl, IClickSupport, IDisposable, IEditableData
    {
        /// <summary>
        /// Created once in the constructor and also set as DataContext, so the XAML bindings and
        /// this code-behind work on the same instance; being readonly ensures RemoveEvents detaches
        /// from the same object AddEvents attached to.
        /// </summary>
        [NotNull]
        private readonly BuchungenViewModel _model;

        /// <summary>
        /// Raised by the ribbon's "Schließen" button, the close button, Close and CloseOhneFrage;
        /// the control does nothing else on closing, so listeners decide what closing means.
        /// </summary>
        public EventHandler<EventArgs> CloseClick;

        /// <summary>
        /// Re-raises the model's help-id events with this control as sender, through SetHilfeId_.
        /// </summary>
        public EventHandler<HilfeIdEventArgs> SetHilfeId;

        /// <summary>
        /// The wait cursor covers XAML loading and view model construction, and the finally block
        /// resets it even if either throws. The model must exist before AddEvents, which throws
        /// otherwise, and DataContext is set last, so bindings see a model whose events are already
        /// wired.
        /// </summary>
        public CtrlBuchungen()
        {
            System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                InitializeComponent();
                _model = new BuchungenViewModel();
                AddEvents();
                DataContext = _model;
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Errors raised while the model switches tabs are shown with the tab name in the caption
        /// instead of reaching the caller.
        /// </summary>
        public void AktiviereTab(BuchungenTabs tab)
        {
            try
            {
                _model.SelectedTab = tab;
            }
            catch (Exception exc)
            {
                ShowException(exc, $"Aktiviere tab {tab}");
            }
        }

        public void AktiviereGebäude(int gebäudeId)
        {
            try
            {
                _model.AktiviereGebäude(gebäudeId);
            }
            catch (Exception exc)
            {
                ShowException(exc, "Aktiviere Gebäude");
            }
        }



        /// <summary>
        /// Together with GetTabIndex this reports the view's current building and tab, which
        /// AktiviereGebäude and AktiviereTab accept back.
        /// </summary>
        public int GetGebäudeId()
        {
            return _model.Gebäude.Id;
        }

        public int GetTabIndex()
        {
            // The enum is cast to its underlying number, so the result matches the BuchungenTabs
            // member order or explicit values.
            return (int) _model.SelectedTab;
        }

        #region Private

        /// <summary>
        /// Events are removed before the model is disposed, so the model cannot call into this
        /// control's dialogs during or after its own disposal.
        /// </summary>
        public void Dispose()
        {
            RemoveEvents();
            _model.Dispose();
        }

        public void SetMenü(Infragistics.Windows.Ribbon.RibbonTabItem tab)
        {
            // MyRibbon is null-checked, so the call does nothing when that element is absent.
            MyRibbon?.SetRibbon(tab);
        }

        public void AktivateMenü(bool aktivate)
        {
            if (_model == null)
                throw new NullReferenceException($"{nameof(_model)}");

            _model.RibbonVisible = aktivate;
        }

        /// <summary>
        /// Only senders of type ButtonTool are handled; anything else is ignored without a message.
        /// </summary>
        public void Menü_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = sender as Infragistics.Windows.Ribbon.ButtonTool;
                if (item != null)
                {
                    switch (item.Id)
                    {
                        case "Schließen":
                            CloseClick?.Invoke(this, EventArgs.Empty);
                            break;
                        case "Drucken":
                            Print();
                            // After a modal print or dunning dialog closes, the pane is
                            // re-activated so focus returns to this view.
                            VisualHelper.ActivatePane(this);
                            break;
                        case "BankkontoDrucken":
                            PrintBank();
                            VisualHelper.ActivatePane(this);
                            break;
                        case "Mahnwesen":
                            Mahnwesen();
                            VisualHelper.ActivatePane(this);
                            break;
                        case "MahnstufeÄndern":
                            MahnstufeÄndern();
                            VisualHelper.ActivatePane(this);
                            break;
                        case "BuchungsvorlagenVerwalten":
                            // Opens template management with false; BuchungsvorlagenBuchen_Click
                            // opens the same dialog with true.
                            DlgBuchungsvorlagen.ShowMe(Window.GetWindow(this), _model.Gebäude.Id, false);
                            break;
                        default:
                            (Global.MainWindow as IClickSupport)?.Menü_Click(sender, e);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }

        /// <summary>
        /// These IEditableData members report no pending changes and always allow closing, because
        /// the edit handlers write changes through the managers as soon as each dialog closes.
        /// </summary>
        public bool DataChanged()
        {
            return false;
        }

        public bool CanClose()
        {
            return true;
        }

        public void Close()
        {
            CloseClick?.Invoke(this, EventArgs.Empty);
        }

        public bool SaveData()
        {
            return true;
        }

        /// <summary>
        /// Closing without a question behaves exactly like Close, because there is nothing to ask
        /// about.
        /// </summary>
        public void CloseOhneFrage()
        {
            Close();
        }

        public string Text => "Buchungen";

        private void AddEvents()
        {
            if (_model == null)
                throw new NullReferenceException($"{nameof(_model)}");

            // This handler set must match RemoveEvents one for one, otherwise the model keeps a
            // reference to this control after Dispose.
            _model.FrageMessage += Model_FrageMessage;
            _model.ForderungVorhanden += Model_ForderungVorhanden;
            _model.ExceptionPassiert += Model_ExceptionPassiert;
            _model.SetHilfeId += SetHilfeId_;
            _model.GetMahngebühr += GetMahngebühr;
        }

        private void RemoveEvents()
        {
            if (_model == null)
                throw new NullReferenceException($"{nameof(_model)}");

            _model.FrageMessage -= Model_FrageMessage;
            _model.ForderungVorhanden -= Model_ForderungVorhanden;
            _model.ExceptionPassiert -= Model_ExceptionPassiert;
            _model.SetHilfeId -= SetHilfeId_;
            _model.GetMahngebühr -= GetMahngebühr;
        }

        /// <summary>
        /// Exceptions reported by the model are shown with the generic caption "Fehler".
        /// </summary>
        private void Model_ExceptionPassiert(object sender, [NotNull] ExceptionEventArgs e)
        {
            ShowException(e.Exception, "Fehler");
        }

        #region Drucken

        public void Print()
        {
            try
            {
                var vm = _model;
                var gebäude = _model.Gebäude;
                var win = Window.GetWindow(this);

                // Ausgaben prints for the selected Umlagekonto and OffenePosten needs no selection.
                // Every other tab needs a Konto and prints by its MieterId and EigentümerId.
                switch (_model.SelectedTab)
                {
                    case BuchungenTabs.Ausgaben:
                        // A missing selection throws ApplicationException, which the catch below
                        // shows under the caption "Drucken".
                        if (vm.Umlagekonto == null)
                            throw new ApplicationException("Umlagekonto ist nicht ausgewählt!");

                        DlgPrintAusgaben.ShowMe(win, gebäude.Id, vm.Umlagekonto.Id);
                        break;
                    case BuchungenTabs.OffenePosten:
                        DlgPrintOffeneposten.ShowMe(win, gebäude.Id);
                        break;
                    default:
                        if (vm.Konto == null)
                            throw new ApplicationException("Zielkonto ist nicht ausgewählt!");

                        DlgPrintEinnahmen.ShowMe(win, gebäude.Id, vm.Konto.MieterId, vm.Konto.EigentümerId);
                        break;
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Drucken");
            }
        }

        /// <summary>
        /// Die Methode wird von extern aufgerufen, um den Auszug an der gewünschten Stelle einzufügen.
        /// </summary>
        /// <param name="gebäudeId"></param>
        /// <param name="kontoauszugPosition"></param>
        public void SetAccountStatement(int? gebäudeId, [NotNull] KontoauszugPosition kontoauszugPosition)
        {
            try
            {
                // gebäudeId may be null and is passed to the model unchanged; the model decides
                // where the statement position goes.
                _model.SetKontoauszugPosition(gebäudeId, kontoauszugPosition);
            }
            catch (Exception ex)
            {
                ShowException(ex, "SetAccountStatement");
            }
        }

        /// <summary>
        /// Prints the selected bank account; with none selected the user sees "Kein Bankkonto
        /// ausgewählt!" and no dialog opens.
        /// </summary>
        public void PrintBank()
        {
            try
            {
                if (_model.Bankkonto == null)
                {
                    throw new ApplicationException("Kein Bankkonto ausgewählt!");
                }

                DlgPrintBankkonto.ShowMe(Window.GetWindow(this), _model.Bankkonto.Id);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Drucken");
            }
        }

        #endregion

        public void Mahnwesen()
        {
            try
            {
                // The open items tab is selected before the dunning print dialog opens for the
                // current building.
                _model.SelectedTab = BuchungenTabs.OffenePosten;
                DlgPrintMahnungen.ShowMe(Window.GetWindow(this), _model.Gebäude.Id);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Mahnwesen");
            }
        }

        public void MahnstufeÄndern()
        {
            try
            {
                // This switches to the OffenePosten tab before the checks, so the user sees the list
                // that a selection is needed from.
                _model.SelectedTab = BuchungenTabs.OffenePosten;
                if (_model.SummeProKonto)
                {
                    throw new ApplicationException(
                        "Diese Funktion steht nur zur Verfügung, wenn die Option \"Summe pro Konto\" ausgeschaltet " +
                        "und ein einzelner OP-Datensatz ausgewählt wird.");
                }
                if (_model.OffenePost == null)
                {
                    throw new ApplicationException("Bitte wählen Sie zunächst einen OP aus der Liste aus!");
                }

                //Mahnstufe bearbeiten
                var op = _model.OffenePost.Original;
                // If the selected entry has no Original, nothing happens and no message is shown.
                if (op != null)
                {
                    DlgSetMahnstufe.ShowMe(Window.GetWindow(this), op);
                    // The update runs whenever the record is not new, whether or not the user
                    // changed anything in the dialog.
                    if (op.EditState != EditState.New)
                    {
                        new OffenepostenManager(Global.Database).Update(op);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Mahnstufe ändern");
            }
        }

        /// <summary>
        /// The model requests a dunning fee in the middle of its work. The cursor is cleared so the
        /// dialog shows a normal pointer, then set back to Wait. There is no try/finally, so if the
        /// dialog throws, the cursor stays cleared and the exception goes to the model.
        /// </summary>
        private void GetMahngebühr(object sender, [NotNull] DoubleEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = null;
            var win = Window.GetWindow(this);
            e.Value = DlgMahngebührAuswahl.GetMahngebühr(win);
            System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
        }

        private void SetHilfeId_(object sender, HilfeIdEventArgs e)
        {
            // The event args are passed on unchanged with this control as sender.
            SetHilfeId?.Invoke(this, e);
        }

        private void Model_ForderungVorhanden(object sender, [NotNull] ForderungVorhandenEventArgs e)
        {
            //Maus muss wieder aufgehoben werden, sonst bleibt Sanduhr
            System.Windows.Input.Mouse.OverrideCursor = null;
            // The dialog stores the user's answer in e, and the model reads it there after the
            // event returns.
            DlgAutobuchungForderungVorhanden.SetAntwort(Window.GetWindow(this), e);
            System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
        }

        private void Model_FrageMessage(object sender, [NotNull] FrageEventArgs e)
        {
            // The YesNo result is stored as the MessageBoxResult value cast to int, so the model
            // compares IntResult with those enum values.
            e.IntResult = (int)MessageBoxEx.Show(Window.GetWindow(this), e.Message, "Eine Frage",
                MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        #endregion //Private

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            // Same effect as Close and the ribbon's "Schließen" button.
            CloseClick?.Invoke(this, EventArgs.Empty);
        }

        #region Buchen

        private void BtnBuchen_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The wait cursor is set for the whole booking run, and the finally block clears
                // it even on error; model event handlers such as GetMahngebühr may clear and
                // restore it in between.
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
                _model.Buchen();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Buchen");
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        #endregion //Buchen

        #region Edit

        /// <summary>
        /// Both this handler and the grid double-click lead to EditBuchung, so they behave the
        /// same.
        /// </summary>
        public void Edit_Click(object sender, RoutedEventArgs e)
        {
            EditBuchung();
        }

        private void EditBuchung()
        {
            try
            {
                // The model supplies the booking selected on the current tab; with nothing
                // selected the user gets a message instead of a dialog.
                var buchung = _model.GetSelectedBuchung();
                if (buchung == null)
                {
                    throw new ApplicationException("Bitte erst eine Buchung auswählen");
                }

                // Ausgaben and Einnahmen have their own edit dialogs. On every other tab only the
                // booking text can be changed.
                switch (_model.SelectedTab)
                {
                    case BuchungenTabs.Ausgaben:
                        EditAusgaben(buchung);
                        break;

                    case BuchungenTabs.Einnahmen:
                        EditEinnahmen(buchung);
                        break;

                    default:
                        EditBuchungstext(buchung);
                        break;
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Buchung bearbeiten");
            }
        }

        /// <summary>
        /// Does nothing when no Umlagekonto is selected. Cancelled bookings only get their text
        /// edited; all others open the full expense dialog with the flag set to true. The change is
        /// written only for a booking that is not new.
        /// </summary>
        private void EditAusgaben([NotNull] Buchung buchung)
        {
            if (_model == null)
                throw new NullReferenceException($"{nameof(_model)}");

            if (_model.Umlagekonto != null)
            {
                if (buchung.Storniert)
                {
                    EditBuchungstext(buchung);
                }
                else
                {
                    DlgAusgabenbuchungBearbeiten.EditBuchung(Window.GetWindow(this), buchung, true);

                    if (buchung.EditState != EditState.New)
                    {
                        new BuchungenManager(Global.Database).Update(buchung);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing without a selected Konto. Only non-cancelled bookings of type Sonstiges get
        /// the full dialog; every other booking only gets its text edited.
        /// </summary>
        private void EditEinnahmen([NotNull] Buchung buchung)
        {
            if (_model == null)
                throw new NullReferenceException($"{nameof(_model)}");

            if (_model.Konto != null)
            {
                if (buchung.Einnahmeart == EinnahmeArt.Sonstiges && !buchung.Storniert)
                {
                    DlgEinnahmebuchungBearbeiten.EditBuchung(Window.GetWindow(this), buchung);

                    if (buchung.EditState != EditState.New)
                    {
                        // Einnahmeart is checked again because the dialog may change it. For
                        // example, Sonstiges switched to another type skips this plain update and
                        // goes to the cancel-and-rebook path below.
                        if (buchung.Einnahmeart == EinnahmeArt.Sonstiges)
                        {
                            new BuchungenManager(Global.Database).Update(buchung);
                        }
                        else
                        {
                            //Jetzt wird es interessant - Beim ändern des Einnahmetyps muss die Buchung storniert und das
                            //Ergebnis der Entscheidungsmatrix neu gebucht werden, wenn bzgl. der Forderung das Selbe gemacht werden muss
                            var db = Global.Database;
                            if (db == null)
                                throw new NullReferenceException($"{nameof(db)}");

                            try
                            {
                                // Cancelling and rebooking run in one transaction, so a failure at
                                // any step rolls back both and leaves the original booking in
                                // place.
                                db.BeginTransaction();
                                var helper = new Buchungshelper(db);

                                //Alle Daten aus Datenbank laden
                                helper.LoadData(buchung.GebäudeId);

                                //Storno ausführen, wenn Forderung vorhanden wird die Forderung storniert
                                helper.DoStorno(buchung.Id);

                                //Die Originalbuchung entspricht dem Stand aus dem Database-Object.
                                //Von dieser Buchung muss eine Kopie erzeugt werden, die dann wieder Add-State hat
                                //und in Save gebucht werden kann
                                var copy = buchung.GetNewCopy();
                                // The copy is booked after the cancellation, and SaveChanges runs
                                // before Commit, so the commit covers both the cancellation and
                                // the new booking.
                                helper.DoBuchung(copy);
                                helper.SaveChanges();
                                db.Commit();
                            }
                            catch (Exception ex)
                            {
                                // The full exception text is shown here and not rethrown, so
                                // EditBuchung's own catch does not show it a second time.
                                db.Rollback();
                                MessageBoxEx.Show(Window.GetWindow(this), ex.ToString(), "Buchung bearbeiten",
                                    MessageBoxButton.OK, MessageBoxImage.Error);
                            }

                        }
                    }
                }
                else
                {
                    EditBuchungstext(buchung);
                }
            }
        }

        /// <summary>
        /// The null check is repeated because this method is reached from three paths, and a null
        /// booking becomes a user message instead of a crash.
        /// </summary>
        private void EditBuchungstext(Buchung buchung)
        {
            try
            {
                if (buchung == null)
                {
                    throw new ApplicationException("Bitte erst eine Buchung auswählen");
                }

                string buchungstext = DlgInputText.EditText(Window.GetWindow(this), "Buchungstext ändern",
                    "Bitte geben Sie den neuen Buchungstext ein:", buchung.Buchungstext, 60);

                // A null result means the dialog was cancelled and nothing changes; any other
                // string, including an empty one, replaces the text.
                if (buchungstext != null)
                {
                    buchung.Buchungstext = buchungstext;
                    if (buchung.EditState != EditState.New)
                    {
                        // As in the other edit paths, only bookings that are not new are written
                        // through the manager.
                        new BuchungenManager(Global.Database).Update(buchung);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Buchung bearbeiten");
            }
        }

        #endregion //Edit

        private void BtnStorno_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The model performs the cancellation under a wait cursor, which the finally block
                // always clears.
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
                _model.DoStorno();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Storno");
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        private void BtnZusätze_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Additions can only be edited when an Umlagekonto is selected; otherwise the
                // click does nothing.
                if (_model.Umlagekonto != null)
                {
                    // The dialog flag is false only for fuel-cost accounts; every other account
                    // gets true.
                    bool mitWC = !_model.Umlagekonto.IstBrennstoffkosten;
                    var buchung = _model.GetBuchungFürEdit();
                    DlgAusgabenbuchungBearbeiten.EditBuchung(Window.GetWindow(this), buchung, mitWC);

                    // The edited booking goes back to the model only when it is not new.
                    if (buchung.EditState != EditState.New)
                    {
                        _model.SetBuchungFürEdit(buchung);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Zusätze bearbeiten");
            }
        }

        private void DataGrid_doubleclick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking the grid edits the selected booking the same way the edit button
            // does.
            EditBuchung();
        }

        private void BtnSonderumlageAssistent_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the special levy assistant for the current building; errors are shown
                // under their own caption.
                DlgSonderumlagen.StartDialog(Window.GetWindow(this), _model.Gebäude.Id);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Sonderumlageassistent-Starten");
            }
        }


        private void BtnOpNeuBerechnen(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the open-items recalculation for the current building.
                DlgOffenenpostenBerechnen.ShowDialog(Window.GetWindow(this), _model.Gebäude.Id);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Neu berechnen");
            }
        }


        private void XamEditor_OnGotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only masked editors are handled. Selecting all text on focus makes typing
                // replace the old value.
                if (sender is Infragistics.Windows.Editors.XamMaskedEditor editor)
                {
                    editor.SelectAll();
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }


        private void BtnHilfe_OnClick(object sender, RoutedEventArgs e)
        {
            ShowHelp();
        }

        private void ShowHelp()
        {
            // The model chooses the help id, which can change with the tab and selection.
            Hilfe.Show(_model.GetHilfeId());
        }

        private void CtrlBuchungen_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // Marking F1 as handled stops it from reaching other key handlers after this help
                // call.
                e.Handled = true;
                ShowHelp();
            }
        }

        private void ShowException(Exception ex, string caption = "Fehler")
        {
            // Every error display here uses the control's own window as owner, so message boxes
            // open over the right window.
            MessageBoxEx.ShowException(Window.GetWindow(this), ex, caption);
        }

        private void Umbuchen_click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Rebooking needs a selected expense booking; cancelled bookings are refused with
                // a message instead of opening the dialog.
                if (_model.AusgabeSelected == null)
                {
                    throw new ApplicationException("Wählen Sie eine Buchung!");
                }

                if (!_model.AusgabeSelected.Original.Storniert)
                {
                    DlgAusgabenUmbuchen.ShowMe(Window.GetWindow(this), _model.AusgabeSelected.Original.Id);
                }
                else
                {
                    MessageBoxEx.Show(Window.GetWindow(this), "Stornobuchungen lassen sich nicht umbuchen.", "Umbuchen",
                        MessageBoxButton.OK);
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }

        private void BuchungsvorlagenBuchen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opened with true, which sets this dialog apart from the ribbon's
                // template-management call with false.
                DlgBuchungsvorlagen.ShowMe(Window.GetWindow(this), _model.Gebäude.Id, true);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }

        private void BtnBuchungszweckeVerwalten_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The booking-purpose dialog is opened without a building id, unlike the other
                // dialogs in this control.
                DlgBuchungsziele.ShowMe(Window.GetWindow(this));
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }
    }
}
