/*
 * Edits one Bankverbindung in a WPF user control whose DataContext is a CtrlBankkontoViewModel,
 * which does the loading, filling and saving. The control adds a wait cursor, confirmation dialogs
 * and exception boxes around those calls. A close is requested by raising CloseClick. CanClose
 * offers to save unsaved changes unless CloseForderungAusgeben has already set
 * _closeForderungAusgegeben, after which it no longer asks. Ribbon buttons go through Menü_Click,
 * which forwards unknown ids to the main window. Questions from the view model arrive through
 * FrageMessage, and the button the user picks is written back into the event args as an int.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Ribbon;
using Lib;
using Lib.Enums;
using Lib.Events;
using Lib.Interfaces;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;
using Lib.Tasks;
using Lib.ViewModels;
using Lib.Annotations;
using WpfControls.Forms;
using WpfControls.Helpers;
using WpfElements;
using UserControl = System.Windows.Controls.UserControl;

#endregion

namespace WpfControls.Controls
{
    /// <summary>
    /// Interaction logic for CtrlBankkonto.xaml
    /// </summary>
    public partial class CtrlBankkonto : UserControl, IEditableData, IClickSupport, IDisposable
    {
        /// <summary>
        /// Created once in the constructor and never replaced. Every load, fill, save and check in
        /// this control goes through it.
        /// </summary>
        [NotNull] private readonly CtrlBankkontoViewModel _model;

        /// <summary>
        /// A public delegate field the host subscribes to. Close raises it only after CanClose
        /// agrees; CloseForderungAusgeben raises it unconditionally.
        /// </summary>
        public EventHandler<EventArgs> CloseClick;

        /// <summary>
        /// Set by CloseForderungAusgeben and never reset in this class. Once it is true, CanClose
        /// skips the unsaved-changes prompt and returns true.
        /// </summary>
        private bool _closeForderungAusgegeben;


        public CtrlBankkonto()
        {
            // The finally block restores the default cursor even if InitializeComponent or the
            // view model constructor throws.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                InitializeComponent();

                _model = new CtrlBankkontoViewModel();
                // The view model's questions are shown by ViewModel_EineFrage, which writes the
                // chosen button back into the event args.
                _model.FrageMessage += ViewModel_EineFrage;

                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }


        public void Init(bool schowAll, bool showButtons)
        {
            _model.Init(schowAll, showButtons);
        }


        public void Dispose()
        {
            // This only removes the KeyDown handler added in CtrlBankkonto_OnLoaded; the
            // FrageMessage subscription made in the constructor stays in place.
            KeyDown -= CtrlBankkonto_KeyDown;
        }


        public void FillForm(Bankkonto bankkonto)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                // Bindings are detached while the model is refilled and reattached afterwards, so
                // every binding reads the new values in one pass.
                DataContext = null;
                _model.FillForm(bankkonto);
                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }


        public int GetId()
        {
            // Reads Id from the current Bankkonto with no null check, so it relies on the model
            // always holding an account.
            return _model.Bankkonto.Id;
        }

        public void LoadData(int? bankkontoId, int? adresseId)
        {
            Logger.Log( "CtrlBankkonto.LoadData()");
            Logger.IndentLevel++;

            try
            {
                // If the user cancels the save prompt, or saving fails, CanClose returns false and
                // the current data stays loaded. LoadData(null, null) from NewBankverbindung goes
                // through the same check.
                if (CanClose())
                {
                    Mouse.OverrideCursor = Cursors.Wait;

                    DataContext = null;
                    _model.LoadData(bankkontoId, adresseId);
                    DataContext = _model;
                }

            }
            catch (Exception ex)
            {
                // Load errors are shown instead of rethrown. The finally block still restores the
                // cursor and the log indent.
                ShowException(ex, "Load Data");
            }
            finally
            {
                Mouse.OverrideCursor = null;

                Logger.IndentLevel--;
                Logger.Log( "CtrlBankkonto.LoadData()-Finish");
            }
        }


        [NotNull]
        public Bankkonto GetBankkonto()
        {

            return _model.Bankkonto;
        }


        public string GetError()
        {
            return _model.Error;
        }


        public bool Speichern(bool mitLoad)
        {
            bool retVal;

            try
            {
                // mitLoad is passed to the view model unchanged. Any exception is shown here and
                // turned into false, so callers only ever get a bool back.
                retVal = _model.Speichern(mitLoad);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
                retVal = false;
            }

            return retVal;
        }


        public bool DataChanged()
        {
            Logger.Log( "CtrlBankkonto.DataChanged()");
            if (_model == null) throw new NullReferenceException("_model");
            return _model.DataChanged();
        }


        public bool CanClose()
        {
            Logger.Log("CtrlBankkonto.CanClose()");
            Logger.IndentLevel++;

            // Worked case: the data has changed and the flag is not set. Yes returns the result of
            // Speichern(false), No returns true and drops the edits, and Cancel (also the default
            // result given to the box) returns false.
            if (!_closeForderungAusgegeben)
            {
                if (DataChanged())
                {
                    MessageBoxResult result = MessageBoxEx.Show(Window.GetWindow(this), "Daten in diesem Formular wurden geändert. Möchten Sie die Daten speichern?", "Bankverbindung", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
                    switch (result)
                    {
                        case MessageBoxResult.Yes:
                        {
                            return Speichern(false);
                        }

                        case MessageBoxResult.No:
                        {
                            return true;
                        }
                        case MessageBoxResult.Cancel:
                        {
                            return false;
                        }
                    }
                }
            }

            Logger.IndentLevel--;
            Logger.Log( "CtrlBankkonto.CanClose()-finish");

            return true;
        }


        public void Close()
        {
            try
            {
                if (CanClose())
                {
                    // Unlike CloseForderungAusgeben, this does not set _closeForderungAusgegeben,
                    // so a later CanClose would prompt again.
                    CloseClick?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }


        public bool SaveData()
        {
            return Speichern(false);
        }


        public void CloseOhneFrage()
        {
            // Setting the flag makes later CanClose calls, such as those made by LoadData or
            // Close, pass without a prompt.
            CloseForderungAusgeben();
        }



        public string Text => "Bankverbindung";

        public void SetMenü(RibbonTabItem tab)
        {
            // MyRibbon may be null, in which case the tab is left unchanged.
            MyRibbon?.SetRibbon(tab);
        }

        public void AktivateMenü(bool aktivate)
        {
            _model.RibbonVisible = aktivate;
        }


        public void Menü_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Only ButtonTool and MenuTool senders are handled. Ids not listed here are
                // ignored for a MenuTool, and for a ButtonTool they are passed on to
                // Global.MainWindow if it implements IClickSupport.
                if (sender is ButtonTool button)
                {
                    switch (button.Id)
                    {
                        case "SpeichernUndSchließen":
                        {
                            // The close happens only after a successful save. A failed save has
                            // already been reported by Speichern and leaves the form open.
                            if (Speichern(false))
                            {
                                CloseForderungAusgeben();
                            }

                            break;
                        }


                        case "Delete":
                        {
                            Delete();
                            VisualHelper.ActivatePane(this);
                            break;
                        }

                        case "NewBankverbindung":
                        {
                            // Passing null ids goes through LoadData, so unsaved changes are
                            // offered for saving before the form is cleared.
                            LoadData(null,null);
                            VisualHelper.ActivatePane(this);
                            break;
                        }

                        default:
                        {
                            if (Global.MainWindow is IClickSupport click)
                            {
                                click.Menü_Click(sender, e);
                            }

                            break;
                        }
                    }
                }
                else
                {
                    if (sender is MenuTool menu)
                    {
                        switch (menu.Id)
                        {
                            case "Speichern":
                            {
                                // Saves with mitLoad true. The returned bool is not checked here,
                                // because Speichern has already shown any error.
                                Speichern(true);
                                VisualHelper.ActivatePane(this);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }


        /// <summary>
        /// A record that was never saved cannot be deleted. The user must confirm, and
        /// BankkontoHelper.BankkontoNotInUse must return true. Deletion is done by Update with
        /// EditState.Deleted, then the form closes without asking.
        /// </summary>
        private void Delete()
        {
            try
            {
                var vm = GetBankkonto();

                if (vm.EditState == EditState.New)
                {
                    MessageBoxEx.Show(Window.GetWindow(this),"Diese Bankverbindung wurde noch nicht gespeichert und kann somit auch nicht gelöscht werden. Um die Bankverbindung zu löschen, wechseln Sie einfach zu einer anderen Bankverbindung bzw. schliessen Sie den Dialog, ohne die Bankverbindung zu speichern!", "Bankverbindung löschen", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                if (MessageBoxEx.Show(Window.GetWindow(this),"Soll die aktuelle Bankverbindung wirklich gelöscht werden?", "Bankverbindung löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }

                // If this returns false, nothing is deleted and the form stays open.
                if(BankkontoHelper.BankkontoNotInUse(Global.Database, vm))
                {
                    // Setting the EditState to Deleted is what makes Update remove the record
                    // rather than store it.
                    vm.EditState = EditState.Deleted;
                    var manager = new BankkontenManager(Global.Database);
                    manager.Update(vm);

                    CloseForderungAusgeben();
                }
            }

            catch (Exception ex)
            {
                ShowException(ex, "Bankverbindung löschen");
            }
        }


        private void ViewModel_EineFrage(object sender, [NotNull] FrageEventArgs e)
        {
            // Cancel is offered only when the view model asks for it, and a null Header falls back
            // to a fixed caption.
            var button = e.MitCancel ? MessageBoxButton.YesNoCancel : MessageBoxButton.YesNo;
            var caption = e.Header ?? "Bitte überprüfen Sie Ihre Eingaben!";

            var result = MessageBoxEx.Show(Window.GetWindow(this), e.Message, caption, button, MessageBoxImage.Question);

            // The MessageBoxResult is stored as an int in the event args, so the view model can
            // read the answer once the event returns.
            e.IntResult = (int)result;
        }

        private void BtnIbanBerechnen_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                _model.IbanBerechnen();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Iban berechnen");
            }
        }

        private void BtnSalden_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Opens the balances dialog for the Id of the current account.
                DlgBanksalden.ShowDialog(Window.GetWindow(this), _model.Bankkonto.Id);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Salden");
            }
        }

        private void CtrlBankkonto_OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Attached on Loaded and detached in Dispose.
            KeyDown += CtrlBankkonto_KeyDown;
        }

        private void CtrlBankkonto_KeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            try
            {
                // Pressing F12 while Right Alt is held toggles ShowSalden. Any other key
                // combination is ignored.
                if (Keyboard.IsKeyDown(Key.RightAlt))
                {
                    if (e.Key == Key.F12)
                    {
                        _model.ShowSalden = !_model.ShowSalden;
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void CloseForderungAusgeben()
        {
            // The flag is set before the event is raised, so if the host's handler calls CanClose,
            // that call returns true without prompting.
            _closeForderungAusgegeben = true;
            CloseClick?.Invoke(this, EventArgs.Empty);
        }
        private void Btn_BanktageErmitteln(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                TageErmitteln();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler bei der Ermittlung");
            }
        }

        private void TageErmitteln()
        {
            if (_model == null) throw new NullReferenceException("_model");
            // Looks up the minimum and maximum bank days for the model's current Iban and writes
            // both back into the model.
            var helper = new DdbacHelper();
            MinMaxBanktage mmt = helper.GetMinMaxBanktage(_model.Iban);

            _model.BanktageMin = mmt.MinTage;
            _model.BanktageMax = mmt.MaxTage;
        }



        private void BtnOk_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // OK saves without reloading and asks for a close only when the save succeeded.
                if(Speichern(false))
                {
                    CloseForderungAusgeben();
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnAbbrechen_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Cancel asks for a close without prompting, so unsaved edits are dropped.
                CloseForderungAusgeben();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnHilfe_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            ShowHelp();
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.Bankkonto);
        }

        private void CtrlBankkonto_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            // F1 is marked handled so it goes no further, then opens the help for this form. This
            // handler is separate from CtrlBankkonto_KeyDown, which is attached in code.
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }
        }

        private void ShowException(Exception ex, string caption = "Fehler")
        {
            // The window that contains this control is the owner of the exception box.
            MessageBoxEx.ShowException(Window.GetWindow(this), ex, caption);
        }
    }
}
