/*
 * Edits the owner of an apartment through a CtrlEigentümerViewModel that the control creates and
 * binds as its DataContext. The host drives the control through public methods: set the apartment
 * or owner, check DataChanged and DataOk, then save. It also listens to EigentümerChanged, which
 * is passed through from the view model. The view model reports errors and yes/no questions
 * through events that this control answers with message boxes. Those subscriptions are made in the
 * constructor and removed in Dispose. Buttons in the view manage co-owner addresses, SEPA
 * mandates, a blank mandate printout and moving to a new owner.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.Events;
using Lib.Interfaces;
using Lib.Manager;
using Lib.Reports.Sepamandate;
using Lib.ViewModels;
using Lib.ViewModels.wohnung;
using WpfControls.Forms;
using WpfControls.Helpers;
using WpfElements;

namespace WpfControls.Controls
{
    public partial class CtrlEigentümer : UserControl, IDisposable
    {
        #region Private Felder

        [NotNull]
        private readonly CtrlEigentümerViewModel _model;

        #endregion Private Felder

        #region Public Delegates

        /// <summary>
        /// Raised whenever the view model raises its own EigentümerChanged, with the view model's
        /// sender and arguments.
        /// </summary>
        public event EventHandler<EventArgs> EigentümerChanged;

        #endregion Public Delegates

        #region Constructors

        public CtrlEigentümer()
        {
            InitializeComponent();
            _model = new CtrlEigentümerViewModel();
            DataContext = _model;
            AddEvents();
        }

        /// <summary>
        /// Unsubscribes before disposing the view model, so no handler of this control runs while
        /// the view model is being torn down.
        /// </summary>
        public void Dispose()
        {
            RemoveEvents();
            _model.Dispose();
        }

        #endregion Constructors

        #region Events

        private void AddEvents()
        {
            _model.ExceptionPassiert += Model_ExceptionPassiert;
            _model.FrageMessage += Model_FrageMessage;
            _model.EigentümerChanged += Model_EigentümerChanged;
        }

        private void RemoveEvents()
        {
            _model.ExceptionPassiert -= Model_ExceptionPassiert;
            _model.FrageMessage -= Model_FrageMessage;
            _model.EigentümerChanged -= Model_EigentümerChanged;
        }

        private void Model_EigentümerChanged(object sender, EventArgs e)
        {
            EigentümerChanged?.Invoke(sender, e);
        }

        private void Model_ExceptionPassiert(object sender, [NotNull] ExceptionEventArgs e)
        {
            ShowException(e.Exception);
        }

        /// <summary>
        /// The view model gets the answer as the MessageBoxResult cast to int, for example Yes
        /// gives 6 and No gives 7.
        /// </summary>
        private void Model_FrageMessage(object sender, [NotNull] FrageEventArgs e)
        {
            e.IntResult = (int)MessageBoxEx.Show(Window.GetWindow(this), e.Message, e.Header, MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        #endregion Events

        #region Öffentliche Methoden

        public int? GetId()
        {
            // Returns null when no owner is loaded.
            return _model.Eigentümer?.Id;
        }

        public void EigentümerLöschen()
        {
            _model.DeleteEigentümer();
        }

        public void SetWohnung(int? wohnungId)
        {
            _model.SetWohnung(wohnungId);
        }

        public void SetEigentümer(int eigentümerId)
        {
            _model.SetEigentümer(eigentümerId);
        }

        /// <summary>
        /// Asks the view model which owner is active on today's date, and returns null if there is
        /// none.
        /// </summary>
        public int? GetEigentümerAktuellId()
        {
            var eigentümer = _model.GetAktiveEigentümer(DateTime.Today);
            return eigentümer?.Id;
        }

        public bool DataChanged()
        {
            return _model.DataChanged();
        }

        public bool DataOk()
        {
            return _model.DataOk();
        }

        /// <summary>
        /// The host should check DataOk before calling this. The method itself only forwards the
        /// call to the view model.
        /// </summary>
        public void SaveData()
        {
            if (_model == null) throw new NullReferenceException(nameof(_model));
            _model.SaveData();
        }

        public void DoEigentümerWechsel(int gebäudeId)
        {
            try
            {
                // Uses 0 as the apartment id when no owner is loaded or the owner has no
                // apartment.
                var wohnungId = _model.Eigentümer?.WohnungId ?? 0;
                var parameter = DlgVertragWechsel.GetVertragwechselParameter(Window.GetWindow(this), true, wohnungId);
                // A null parameter means the dialog produced no parameters, and then nothing
                // changes.
                if (parameter != null)
                    _model.DoEigentümerWechsel(parameter, gebäudeId);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Neuer Eigentümer");
            }
        }

        #endregion Öffentliche Methoden

        #region Commands

        private void EigentümergemeinschaftAdd(object sender, RoutedEventArgs e)
        {
            try
            {
                // A co-owner address can only be added to an owner that already exists, so the
                // user is first told to pick one.
                if (_model.Eigentümer == null)
                {
                    var msg = "Bitte wählen Sie zunächst einen Eigentümer aus. Um einen komplett neuen Eigentümerdatensatz anzulegen, wählen Sie bitte unter Weitere Funktionen den Menüpunkt Neu/Eigentümer.";
                    MessageBoxEx.Show(Window.GetWindow(this), msg, "Kein Eigentümer gewählt", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    // AdresseAusgewählt is a static event, so the handler is attached only for the
                    // duration of the ShowMe call. Removing it afterwards keeps the static event
                    // from holding on to this control and from sending later selections here.
                    AdressauswahlViewModel.AdresseAusgewählt += AdresseAusgewählt;
                    DlgAdressAuswahl.ShowMe(Window.GetWindow(this), _model.Adressen?.ToList());
                    AdressauswahlViewModel.AdresseAusgewählt -= AdresseAusgewählt;
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Eigentümer hinzufügen");
            }
        }

        private void AdresseAusgewählt(object sender, [NotNull] AusgewählteAdresseEventArgs e)
        {
            try
            {
                // Writes the view model's result back into the event arguments, so the caller can
                // see whether adding the selected address worked.
                e.AdresseErfolgreichAusgewählt = _model.EigentümerAddAdresse(e.Adresse.Id);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void EigentümergemeinschaftDelete(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.EigentümerRemoveAdresse();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Eigentümer löschen");
            }
        }

        private void CreateMandate(object sender, RoutedEventArgs e)
        {
            try
            {
                // The mandate dialog opens only if the view model finds the data complete. The
                // owner is checked again because its id is read directly.
                if (_model.DatenFürMandatsverwaltungOk())
                {
                    if (_model.Eigentümer == null) throw new NullReferenceException("_model.Eigentümer");
                    DlgSepaMandate.ShowMe(Window.GetWindow(this), _model.Eigentümer.Id, false);
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Mandate verwalten");
            }
        }

        private void BlankoMandatDrucken(object sender, RoutedEventArgs e)
        {
            // The wait cursor is reset in the finally block, so it is cleared on errors as well.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                if (_model.Eigentümer == null)
                    throw new ApplicationException("Es ist kein Eigentümer ausgewählt!");

                var daten = DataForEmptyMandat.GetData(_model.Eigentümer, false);
                // Looks up the report layout named "SEPA Mandat" through a ReportManager on the
                // global database.
                var report = new ReportManager(Global.Database).SelectByName("SEPA Mandat", true);
                var window = Window.GetWindow(this);
                if (window == null) throw new NullReferenceException(nameof(window));
                ReportHelper.ProcessBlankoMandat(window, report, daten);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Mandat drucken");
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void Grid_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens the address only when one is loaded and the main window implements
                // IMainMenu.
                if (_model.Adresse != null && Global.MainWindow is IMainMenu mainMenu)
                    mainMenu.ShowAdresse(_model.Adresse.Id);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Adresse anzeigen");
            }
        }

        #endregion Commands

        #region Sonstiges

        /// <summary>
        /// Shared error display, with "Fehler" as the caption unless the caller passes another one.
        /// </summary>
        private void ShowException(Exception ex, string caption = "Fehler")
        {
            MessageBoxEx.ShowException(Window.GetWindow(this), ex, caption);
        }

        #endregion Sonstiges
    }
}
