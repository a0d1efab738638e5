/*
 * Code-behind for the editor view of a single Vorgang: it wraps a CtrlVorgangViewModel set as
 * DataContext, maps ribbon tool IDs to load, save, delete, copy and dialog actions, and turns the
 * model's question and exception events into message boxes. Closing is requested by raising
 * CloseClick, and once CloseForderungAusgeben has set _closeForderungAusgegeben, CanClose stops
 * asking about unsaved changes. Loading goes through CanClose first, so pending changes can be
 * saved, discarded or the load cancelled. Save errors are shown and reported as false rather than
 * thrown. Event subscriptions made in the constructor are removed again in Dispose.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Ribbon;
using Lib;
using Lib.Enums;
using Lib.Events;
using Lib.Interfaces;
using Lib.Model;
using Lib.ViewModels;
using Lib.ViewModels.Vorgänge;
using WpfControls.Elements;
using WpfControls.Forms;
using WpfElements;

namespace WpfControls.Controls
{
    public partial class CtrlVorgang : IEditableData, IDisposable, IClickSupport
    {
        /// <summary>
        /// Raised to ask the host to close this view; the Schließen menu, Close (after CanClose)
        /// and CloseForderungAusgeben raise it.
        /// </summary>
        public event EventHandler<EventArgs> CloseClick;

        private readonly CtrlVorgangViewModel _model;

        /// <summary>
        /// Set once a close has been requested after save-and-close, OK, delete or CloseOhneFrage;
        /// from then on CanClose returns true without prompting, and no shown code resets it.
        /// </summary>
        private bool _closeForderungAusgegeben;

        public CtrlVorgang()
        {
            // The wait cursor covers InitializeComponent and model construction; the finally
            // restores the normal cursor even if construction throws.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                InitializeComponent();

                _model = new CtrlVorgangViewModel();
                DataContext = _model;
                // Runs only after _model is assigned; Dispose undoes it through RemoveEvents.
                AddEvents(_model);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        public void SetMenu(RibbonTabItem tab)
        {
            MyRibbon?.SetRibbon(tab);
        }

        /// <summary>
        /// Accepts either a ButtonTool or a MenuTool and dispatches on its Id; any other sender
        /// type is ignored, and exceptions from the chosen action are shown instead of propagated.
        /// </summary>
        public void Menü_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var b = sender as ButtonTool;
                if (b != null)
                {
                    Menu(b.Id);
                }
                else
                {
                    var m = sender as MenuTool;
                    if (m != null)
                    {
                        Menu(m.Id);
                    }
                }
            }
            catch (Exception exception)
            {
                ShowException(exception);
            }
        }

        private void Menu(string id)
        {
            // IDs not listed below do nothing.
            switch (id)
            {
                case "NewVorgang":
                    // Passing null goes through CanClose, so unsaved changes are prompted for
                    // before the model loads with no id.
                    LoadData(null);
                    break;
                case "Speichern":
                    // true reloads the saved Vorgang afterwards so the view shows the stored
                    // state.
                    SaveData(true);
                    break;
                case "Vorgangsarten":
                    Vorgangsarten();
                    break;
                case "Aktivitätsarten":
                    Aktivitätsarten();
                    break;
                case "SpeichernUndSchließen":
                    // No reload because the view is closing; close is requested only when saving
                    // succeeded, so a failed save leaves the view open with its edits.
                    if (SaveData(false))
                    {
                        CloseForderungAusgeben();
                    }
                    break;
                case "Delete":
                    Delete();
                    break;
                case "VorgangKopieren":
                    VorgangKopieren();
                    break;
                case "Rollen":
                    DlgRollen.ShowMe(Window.GetWindow(this));
                    break;
                case "Schließen":
                    // Raises the close request directly, without running CanClose here.
                    CloseClick?.Invoke(this, EventArgs.Empty);
                    break;
            }
        }

        private void VorgangKopieren()
        {
            try
            {
                _model.VorgangKopieren();
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }

        public void AktivateMenü(bool aktivate)
        {
            _model.RibbonVisible = aktivate;
        }

        public int? GetId()
        {
            // Null when no Vorgang is loaded.
            return _model.Vorgang?.Original.Id;
        }

        public void ShowAktivität(int aktivitätId)
        {
            try
            {
                // Finds the Vorgang that owns the activity; when none is found, nothing is loaded
                // or selected.
                var vorgangId = _model.GetVorgangId(aktivitätId);
                if (vorgangId != null)
                {
                    // Goes through the unsaved-changes prompt; if the user cancels, the current
                    // Vorgang stays loaded and the lookup below searches its activities instead.
                    LoadData(vorgangId);
                    _model.SelectedTab = VorgangTabs.Aktivitäten;
                    var aktivität = _model.Aktivitäten.FirstOrDefault(x => x.Original.Id == aktivitätId);
                    if (aktivität != null)
                    {
                        // Puts the matching activity row into edit mode, but only if it is in the
                        // loaded list.
                        DataGrid.SetEditMode(aktivität);
                    }
                }
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }

        public void LoadData(int? vorgangId)
        {
            try
            {
                // If CanClose refuses (Cancel, or Yes with a failed save), the current data stays
                // untouched.
                if (CanClose())
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    LoadDataOhneFrage(vorgangId);
                }
            }
            catch (Exception e)
            {
                ShowException(e);
            }
            finally
            {
                // Cleared even when CanClose refused and no wait cursor was set.
                Mouse.OverrideCursor = null;
            }
        }

        public bool SaveData(bool mitLoad)
        {
            // SaveData_ has already shown any error, so false here only tells the caller the save
            // failed.
            if (SaveData_())
            {
                if (mitLoad)
                {
                    // The reload uses the saved Original's Id and is skipped when Original or its
                    // Id is null.
                    var id = _model.Vorgang.Original?.Id;
                    if (id != null)
                    {
                        LoadDataOhneFrage(id);
                    }
                }
                return true;
            }
            return false;
        }

        public bool DataChanged()
        {
            return _model.DataChanged();
        }

        public bool CanClose()
        {
            // After a close request, no question is asked.
            if (!_closeForderungAusgegeben)
            {
                if (DataChanged())
                {
                    var result = MessageBoxEx.Show(Window.GetWindow(this), "Daten in diesem Formular wurden geändert. Möchten Sie die Daten speichern?",
                        Text, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                    // Yes returns the outcome of a save without reload, No discards, and Cancel
                    // keeps the view; any other result falls through to true.
                    switch (result)
                    {
                        case MessageBoxResult.Yes:
                            return SaveData(false);
                        case MessageBoxResult.No:
                            return true;
                        case MessageBoxResult.Cancel:
                            return false;
                    }
                }
            }
            return true;
        }

        public void Close()
        {
            if (CanClose())
            {
                CloseClick?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Saves without reloading.
        /// </summary>
        public bool SaveData()
        {
            return SaveData(false);
        }

        public void CloseOhneFrage()
        {
            // Marks the close as already requested, so no save prompt follows, then raises
            // CloseClick.
            CloseForderungAusgeben();
        }

        public string Text => "Vorgang";

        public void Dispose()
        {
            // The model is disposed first, then the handlers added in the constructor are
            // detached.
            _model.Dispose();
            RemoveEvents(_model);
        }

        private void Vorgangsarten()
        {
            DlgVorgangsarten.ShowMe(Window.GetWindow(this));
        }

        private void Aktivitätsarten()
        {
            DlgAktivitätsarten.ShowMe(Window.GetWindow(this));
        }

        /// <summary>
        /// No prompt, cursor handling or exception handling here; callers provide those.
        /// </summary>
        private void LoadDataOhneFrage(int? vorgangId)
        {
            _model.LoadData(vorgangId);
        }

        private void Delete()
        {
            try
            {
                // Close is requested only when the model reports that the delete went through.
                bool ok = _model.DeleteVorgang();
                if (ok)
                {
                    CloseForderungAusgeben();
                }
            }
            catch (Exception e)
            {
                ShowException(e, "Vorgang löschen");
            }
        }

        private void AddEvents(CtrlVorgangViewModel model)
        {
            model.FrageMessage += Model_FrageMessage;
            model.ExceptionPassiert += Model_ExceptionPassiert;
        }

        private void RemoveEvents(CtrlVorgangViewModel model)
        {
            model.FrageMessage -= Model_FrageMessage;
            model.ExceptionPassiert -= Model_ExceptionPassiert;
        }

        private void Model_ExceptionPassiert(object sender, ExceptionEventArgs e)
        {
            ShowException(e.Exception, "Fehler");
        }

        private void Model_FrageMessage(object sender, FrageEventArgs e)
        {
            // Answers the model's question synchronously: the model reads e.IntResult after
            // raising the event.
            var result = MessageBoxEx.Show(Window.GetWindow(this),
                e.Message, e.Header, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

            // Stores the WPF MessageBoxResult value as an int, e.g. Yes becomes 6, No 7 and Cancel
            // 2.
            e.IntResult = (int)result;
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            Logger.Log("CtrlAdresse.BtnOk_OnClick()");
            // Indent is raised here and lowered after the try/catch; the catch handles every
            // exception, so both log lines are always reached.
            Logger.IndentLevel++;
            try
            {
                // Saves without reload and requests close only on success.
                if (SaveData_())
                {
                    CloseForderungAusgeben();
                }
            }
            catch (Exception exception)
            {
                ShowException(exception);
            }
            Logger.IndentLevel--;
            Logger.Log("CtrlAdresse.BtnOk_OnClick()-finisch");
        }

        private void CloseForderungAusgeben()
        {
            // The flag is set before the event, so any CanClose call the host makes while or after
            // handling CloseClick returns true without prompting.
            _closeForderungAusgegeben = true;
            CloseClick?.Invoke(this, EventArgs.Empty);
        }

        private void ShowException(Exception ex, string caption = "Fehler")
        {
            MessageBoxEx.ShowException(Window.GetWindow(this), ex, caption);
        }

        private bool SaveData_()
        {
            bool ok = true;
            try
            {
                // Any exception from the model becomes an error box and a false result.
                _model.SaveData();
            }
            catch (Exception e)
            {
                ShowException(e, "Fehler beim Speichern des Vorgangs");
                ok = false;
            }
            finally
            {
                // Clears any override cursor, including a wait cursor a caller may have set.
                Mouse.OverrideCursor = null;
            }

            return ok;
        }

        private void BtnAddAktivität_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The new activity row goes straight into edit mode in the grid.
                var newAktivität = _model.AddAktivität();
                DataGrid.SetEditMode(newAktivität);
            }
            catch (Exception exception)
            {
                ShowException(exception, "Aktivität hinzufügen");
            }
        }

        private void BtnDeleteAktivität_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.DeleteAktivität();
            }
            catch (Exception exception)
            {
                ShowException(exception, "Aktivität löschen");
            }
        }

        private void BtnUp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.AktivitätUp();
            }
            catch (Exception exception)
            {
                ShowException(exception);
            }
        }

        private void BtnDown_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.AktivitätDown();
            }
            catch (Exception exception)
            {
                ShowException(exception);
            }
        }

        private void BtnAdresseHinzufügen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var vorhandene = _model.GetVorhandeAdressen();
                // The static event is subscribed only around the ShowMe call, and the finally
                // removes it even on exception, so this view does not keep receiving selections
                // from other dialog uses.
                AdressauswahlMultiViewModel.AdresseAusgewählt += AdresseAusgewählt;
                DlgAdressAuswahlMulti.ShowMe(Window.GetWindow(this), vorhandene);
            }
            catch (Exception exception)
            {
                ShowException(exception);
            }
            finally
            {
                AdressauswahlMultiViewModel.AdresseAusgewählt -= AdresseAusgewählt;
            }
        }

        private void BtnAdresseLöschen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.RemoveAdresse();
            }
            catch (Exception exception)
            {
                ShowException(exception);
            }
        }

        private void AdresseAusgewählt(object sender, AusgewählteAdresseEventArgs e)
        {
            try
            {
                // Reports back whether the model accepted the address; on an exception the flag
                // keeps its previous value.
                e.AdresseErfolgreichAusgewählt = _model.AddAdresse(e.Adresse.Id);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void Beteiligte_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Only acts when a participant is selected and the main window implements
                // IMainMenu, which then shows that participant's Adresse.
                if (_model.Beteiligte != null)
                {
                    var main = Global.MainWindow as IMainMenu;
                    if (main != null)
                    {
                        main.ShowAdresse(_model.Beteiligte.Adresse.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.Vorgang);
        }

        private void CtrlVorgang_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // F1 is marked handled so it is not processed further, then the Vorgang help topic
                // opens.
                e.Handled = true;
                ShowHelp();
            }
        }
    }
}
