/*
 * Hosts the editor for one allocation account (Umlagekonto) and forwards nearly all data work to a
 * FrmUmlagekontoViewModel that serves as DataContext. Ribbon buttons, toolbar buttons, grid
 * buttons and F1 all land in handlers here. These handlers gate any step that would drop edits
 * (loading, navigating, creating, starting the assistant) behind a save prompt in CanClose or
 * CanAssistentStart. Closing is only requested by raising CloseClick; the
 * _closeForderungAusgegeben flag, set just before raising it, makes later CanClose calls skip the
 * prompt. The view model asks questions and reports errors back through two events, which are
 * answered here with message boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Ribbon;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.Events;
using Lib.Extensions;
using Lib.Interfaces;
using Lib.Model;
using Lib.Optionen;
using Lib.ViewModels.frmUmlagekonto;
using WpfControls.Elements;
using WpfControls.Forms;
using WpfControls.Helpers;
using WpfElements;
using Cursors = System.Windows.Input.Cursors;

namespace WpfControls.Controls
{
    /// <summary>
    /// Interaktionslogik für CtrlUmlagekonto.xaml
    /// </summary>
    // ReSharper disable once RedundantExtendsListEntry
    public partial class CtrlUmlagekonto : System.Windows.Controls.UserControl, IClickSupport, IEditableData
    {
        /// <summary>
        /// Created once in the constructor and never replaced, so every method can use it without a
        /// null check.
        /// </summary>
        [NotNull]
        private readonly FrmUmlagekontoViewModel _model;

        /// <summary>
        /// Raised to ask the host to close this control; the control does not remove itself.
        /// </summary>
        public System.EventHandler<EventArgs> CloseClick;

        /// <summary>
        /// Set by CloseForderungAusgeben; while true, CanClose answers true without asking. Nothing
        /// in this class clears it.
        /// </summary>
        private bool _closeForderungAusgegeben;

        public CtrlUmlagekonto()
        {
            // The finally block resets the cursor and log indent even if InitializeComponent or
            // the view model constructor throws.
            try
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                Logger.Log("CtrlUmlagekonto.Constructor()");
                Logger.IndentLevel++;
                InitializeComponent();
                _model = new FrmUmlagekontoViewModel();
                // Both handlers are attached before DataContext is set, so questions and errors
                // the view model raises during binding are already shown.
                _model.FrageMessage += _model_FrageMessage;
                _model.ExceptionPassiert += _model_ExceptionPassiert;
                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
                Logger.IndentLevel--;
                Logger.Log("CtrlUmlagekonto.Constructor()-finish");
            }
        }

        private void _model_ExceptionPassiert(object sender, ExceptionEventArgs e)
        {
            ShowException(e.Exception);
        }

        private void _model_FrageMessage(object sender, FrageEventArgs e)
        {
            // The view model waits for this answer: the chosen button is stored as an int in
            // e.IntResult, which the sender reads after the event returns.
            MessageBoxResult erg = MessageBoxEx.Show(Window.GetWindow(this), e.Message, e.Header,  MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            e.IntResult = (int) erg;
        }

        public void Ini(bool mitCombo)
        {
            Logger.Log("CtrlUmlagekonto.Ini()");
            // Stored on the view model; this control does not read the value itself.
            _model.MitCombo = mitCombo;
        }

        public int GetId()
        {
            // Throws if the view model has no current account, unlike GetAktivesKonto, which
            // returns null then.
            return _model.Umlagekonto.Id;
        }
        public void SetMenü(RibbonTabItem tab)
        {
            // Does nothing while MyRibbon is null.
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
                // Ribbon buttons are dispatched by their Id string; a MenuTool only handles
                // "Speichern". Any exception from a branch is shown by the catch below.
                if (sender is ButtonTool button)
                {
                    switch (button.Id)
                    {
                        case "SpeichernUndSchließen":
                            // Save first; if SaveData throws, the catch stops the method before
                            // the close request is raised.
                            SaveData();
                            CloseForderungAusgeben();
                            break;
                        case "Schließen": 
                            // Raises the close request directly, without the save prompt that
                            // Close() shows.
                            CloseClick?.Invoke(this, EventArgs.Empty);
                            break;
                        case "Delete": 
                            _model.DeleteKonto();
                            // Each branch that may open a dialog or prompt hands focus back to
                            // this pane afterwards.
                            VisualHelper.ActivatePane(this);
                            break;
                        case "NewUmlagekontoGebäude": 
                            NeuesUmlagekontoGebäude();
                            VisualHelper.ActivatePane(this);
                            break;
                        case "NewUmlagekontoGlobal":
                            NeuesUmlagekontoGlobal();
                            VisualHelper.ActivatePane(this);
                            break;
                        case "NewUmlagekontoStandard": 
                            NeuesUmlagekontoStandard();
                            VisualHelper.ActivatePane(this);
                            break;
                        case "UmlagekontoAssistent": 
                            CallAssistent();
                            VisualHelper.ActivatePane(this);
                            break;
                        default:
                            // Ids this control does not know are passed on to the main window,
                            // provided it implements IClickSupport.
                            if (Global.MainWindow is IClickSupport clickSupport)
                            {
                                clickSupport.Menü_Click(sender, e);
                            }
                            break;
                    }
                }
                else if (sender is MenuTool menu)
                {
                    switch (menu.Id)
                    {
                        case "Speichern":
                            // Saves and then reloads the account from the store, so the grid shows
                            // the saved state.
                            SaveData(true);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        public void Close()
        {
            // If the user picks Cancel in the save prompt, no close request is raised.
            if (CanClose())
            {
                CloseClick?.Invoke(this, EventArgs.Empty);
            }
        }

        public void CloseOhneFrage()
        {
            // Raises CloseClick with the flag set, so the close goes ahead without a prompt.
            CloseForderungAusgeben();
        }

        public string Text { get { return "Umlagekonto"; } }

        public bool DataChanged()
        {
            Logger.Log("CtrlUmlagekonto.DataChanged()");
            return _model.DataChanged();
        }
        public void LoadData(int id, bool reload)
        {
            Logger.Log("CtrlUmlagekonto.LoadData()");
            // On Cancel the current account stays loaded; on Yes it is saved before the new id is
            // loaded.
            if (CanClose())
            {
                _model.LoadData(id, reload);
            }
        }

        /// <summary>
        /// Loads with no save prompt; SaveData(true) uses it after saving, when there is nothing
        /// left to ask about.
        /// </summary>
        public void LoadDataOhnePrüfung(int id, bool reload)
        {
            Logger.Log("CtrlUmlagekonto.LoadDataOhnePrüfung()");
            Logger.IndentLevel++;
            _model.LoadData(id, reload);
            Logger.IndentLevel--;
            Logger.Log("CtrlUmlagekonto.LoadDataOhnePrüfung()-finisch");
        }

        public void SetNeuesUmlagekonto(int? gebäudeId, bool istGlobal)
        {
            Logger.Log("CtrlUmlagekonto.SetNeuesUmlagekonto()");
            _model.SetNeuesUmlagekonto(gebäudeId, istGlobal);
        }

        public Umlagekonto GetAktivesKonto()
        {
            // Returns the model object behind the account's view model, or null when no account is
            // loaded.
            return _model.Umlagekonto?.Original;
        }
        public void SetGebäudeId(int gebäudeId)
        {
            Logger.Log("CtrlUmlagekonto.SetGebäudeId()");
            _model.SetGebäudeId(gebäudeId);
        }

        public bool SaveData()
        {
            // Public saving never reloads; only the ribbon "Speichern" menu uses the reloading
            // overload.
            return SaveData(false);
        }

        private bool SaveData(bool mitLoad)
        {
            // Save errors are not caught here but propagate to the caller, so this method returns
            // true only when _model.SaveData returned normally.
            _model.SaveData();
            if (mitLoad)
            {
                // The id is read after the save; with no current account nothing is reloaded.
                int? id = _model.Umlagekonto?.Id;
                if (id != null)
                {
                    LoadDataOhnePrüfung(id.Value, true);
                }
            }
            return true;
        }

        public void Dispose()
        {
            Logger.Log("CtrlUmlagekonto.Dispose()");
            _model.Dispose();
        }

        private void NeuesUmlagekontoGebäude()
        {
            if (CanClose())
            {
                // The dialog supplies the building for the new account; if it returns null, no
                // account is created.
                UmlagekontoAuswahl kontoTyp = DlgUmlagekontoTyp.GetKontoanlageTyp(Window.GetWindow(this), true, true);
                if (kontoTyp != null)
                {
                    SetNeuesUmlagekonto(kontoTyp.GebäudeId, false);
                }
            }
        }
        private void NeuesUmlagekontoGlobal()
        {
            if (CanClose())
            {
                // A global account has no building: gebäudeId null, istGlobal true.
                SetNeuesUmlagekonto(null, true);
            }
        }
        private void NeuesUmlagekontoStandard()
        {
            if (CanClose())
            {
                // Standard account: no building and not global.
                SetNeuesUmlagekonto(null, false);
            }
        }

        private void CallAssistent()
        {
            if (CanAssistentStart())
            {
                // The assistant opens only when an account is loaded.
                Umlagekonto kontobasis = GetAktivesKonto();
                if (kontobasis != null)
                {
                    DlgUmlagekontoassistent.ShowMe(Window.GetWindow(this),kontobasis.Id,false);
                }
                
            }
        }

        private bool CanAssistentStart()
        {
            bool res = true;
            // With no pending changes, the assistant may start at once; otherwise the user must
            // save or cancel.
            if (DataChanged())
            {
                string msg = "Vor Verwendung des Umlagekonten-Assistenten " +
                             " müssen Sie die bisherigen Änderungen an den Umlagekonto speichern." +
                              "\n\nMöchten Sie das Umlagekonto jetzt speichern und den Assistenten starten?";
                
                if (MessageBoxEx.Show(Window.GetWindow(this), msg, "Umlagekonten-Assistent",
                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    res = false;
                }
                else
                {
                    // Yes saves the changes; a save error propagates to the caller, so the
                    // assistant is not started.
                    res = SaveData();
                }
            }

            return res;
        }


        private void BestandHinzufügen_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Holdings (Bestand) can only be added to an account that has a building and has
                // been stored; an Id of 0 is treated as not yet saved.
                if (_model.Gebäude == null || _model.Umlagekonto == null)
                    throw new ApplicationException("Speichern Sie bitte zuerst die Daten!");
                if (_model.Umlagekonto.Id == 0)
                    throw new ApplicationException("Speichern Sie bitte zuerst die Daten!");

                UmlagekontobestandViewModel bestand = _model.AddBestand();
                // Puts the grid into edit mode on the new row so the user can type into it
                // straight away.
                DataGridExtension.SetEditMode(MyDataGrid, bestand);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Bestand hinzufügen");
            }
        }

        private void BestandLöschen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the view model has no selected holding, the grid's active row is used, but
                // only if it is an UmlagekontobestandViewModel.
                if (_model.Bestand == null)
                {
                    if (MyDataGrid.ActiveDataItem != null)
                    {
                        if (MyDataGrid.ActiveDataItem is UmlagekontobestandViewModel umlage) _model.Bestand = umlage;
                    }
                }


                // Called even when no holding could be found; what happens then is up to the view
                // model.
                _model.BestandLöschen();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Bestand löschen");
            }
        }

        private void BestandBearbeiten_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens a modal dialog on the active row's model object; nothing happens if no
                // holding row is active.
                if (MyDataGrid.ActiveDataItem is UmlagekontobestandViewModel bestand)
                    new DlgUmlagebestandBearbeiten(bestand.Original) { Owner = Window.GetWindow(this) }.ShowDialog();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Zwischenbestand bearbeiten");
            }
        }


        private void CloseForderungAusgeben()
        {
            // Set before raising the event, so a handler that calls CanClose closes without a
            // prompt.
            _closeForderungAusgegeben = true;
            CloseClick?.Invoke(this, EventArgs.Empty);
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            Logger.Log("CtrlUmlagekonto.BtnOk_OnClick()");
            Logger.IndentLevel++;
            try
            {
                // Saves through the view model directly; if this throws, the close request is
                // skipped and the error is shown.
                _model.SaveData();
                CloseForderungAusgeben();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
            finally
            {
                Logger.IndentLevel--;
                Logger.Log("CtrlUmlagekonto.BtnOk_OnClick()-finish");
            }
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            Logger.Log("CtrlUmlagekonto.BtnClose_OnClick()");
            try
            {
                CloseForderungAusgeben();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnNeu_OnClick(object sender, RoutedEventArgs e)
        {
            Logger.Log("CtrlUmlagekonto.BtnNeu_OnClick()");
            try
            {
                if (_model.Umlagekonten == null)
                    throw new NullReferenceException("_model.Umlagekonten");

                // Collects the numbers of the accounts already loaded (null for null entries) and
                // passes them to the dialog that creates the new account.
                List<string> kontonummern = _model.Umlagekonten.ToList()
                    .Select(x => x?.Nummer).ToList();

                Umlagekonto umlage = DlgUmlagekontoNeu.GetNewUmlagekonto(Window.GetWindow(this), kontonummern);
                // A null result from the dialog adds nothing.
                if (umlage != null)
                {
                    _model.AddKonto(umlage);
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnLöschen_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Logger.Log("CtrlUmlagekonto.BtnLöschen_OnClick()");
                _model.DeleteKonto();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnAssistent_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same check as CanAssistentStart but without logging and with the message written
                // in the plural.
                if (CanAsstentStart())
                {
                    Umlagekonto kontobasis = _model.Umlagekonto?.Original;
                    if (kontobasis != null)
                    {
                        DlgUmlagekontoassistent.ShowMe(Window.GetWindow(this), kontobasis.Id, false);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Assistent");
            }
        }

        private bool CanAsstentStart()
        {
            bool res = true;
            // Asks the view model directly, bypassing the logging in DataChanged.
            if (_model.DataChanged())
            {
                string msg = "Vor Verwendung des Umlagekonten-Assistenten " +
                             " müssen Sie die bisherigen Änderungen an den Umlagekonten speichern." +
                             "\n\nMöchten Sie die Umlagekonten jetzt speichern und den Assistenten starten?";

                if (MessageBoxEx.Show(Window.GetWindow(this), msg, "Umlagekonten-Assistent",
                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    res = false;
                }
                else
                {
                    res = SaveData();
                }
            }

            return res;
        }
         
        private void BtnFirst_OnClick(object sender, RoutedEventArgs e)
        {
            Move(MoveType.First);
        }

        private void BtnPrevious_OnClick(object sender, RoutedEventArgs e)
        {
            Move(MoveType.Previous);
        }

        private void BtnNext_OnClick(object sender, RoutedEventArgs e)
        {
            Move(MoveType.Next);
        }

        private void BtnLast_OnClick(object sender, RoutedEventArgs e)
        {
            Move(MoveType.Last);
        }

        private void Move(MoveType moveType)
        {
            try
            {
                if (CanClose())
                {
                    // The wait cursor is set only after the save prompt, so the prompt itself
                    // shows the normal cursor; finally resets it in every case.
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    _model.Move(moveType);
                }
            }
            catch (Exception ex)
            {
                // Navigation errors show only the message text, not the full exception dialog used
                // elsewhere.
                MessageBoxEx.Show(Window.GetWindow(this), ex.GetMessage(), "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }


        public bool CanClose()
        {
            // After a close request was raised, unsaved changes are dropped without asking.
            if (!_closeForderungAusgegeben)
            {
                if (DataChanged())
                {
                    MessageBoxResult res = MessageBoxEx.Show(Window.GetWindow(this),
                        "Daten in diesem Formular wurden geändert. Möchten Sie die Daten speichern?",
                        "Umlagekonto", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);

                    switch (res)
                    {
                        case MessageBoxResult.Yes:
                            // Yes saves and allows the step; a save error propagates to the caller
                            // instead of returning false.
                            _model.SaveData();
                            return true;
                        case MessageBoxResult.No:
                            // No falls through to return true, so the step goes ahead and the
                            // edits are dropped.
                            break;
                        case MessageBoxResult.Cancel:
                            return false;
                    }
                }
            }

            return true;
        }

        private void BtnHilfe_OnClick(object sender, RoutedEventArgs e)
        {
            ShowHelp();
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.GebäudeUmlagekonten);
        }

        private void CtrlUmlagekonto_OnKeyDown(object sender, [NotNull]KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // Marks the key as handled so F1 is not routed on to other elements.
                e.Handled = true;
                ShowHelp();
            }
        }


        private void ShowException(Exception ex, string caption = "Fehler")
        {
            // The owning window is passed so the error box is tied to it.
            MessageBoxEx.ShowException(System.Windows.Window.GetWindow(this), ex, caption);
        }


    }
}
