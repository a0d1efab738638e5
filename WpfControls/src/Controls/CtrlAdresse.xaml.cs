/*
 * Code-behind for an address editing control. It hands data work to a CtrlAdresseViewModel set as
 * its DataContext, and itself handles dialogs, the wait cursor and closing. Loading, moving
 * between records and closing all pass through CanClose, which offers to save unsaved changes.
 * Saving wraps the view model's save and the info control's save in one database transaction.
 * Closing is requested by raising CloseClick; CloseForderungAusgeben also sets a flag so later
 * CanClose calls skip the unsaved-changes question.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Ribbon;
using Lib;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Interfaces;
using Lib.Model;
using Lib.Tasks;
using Lib.ViewModels;
using Lib.ViewModels.frmAdresse;
using Lib.Annotations;
using WpfControls.Forms;
using WpfControls.Helpers;
using WpfControls.ViewModels;
using WpfElements;

namespace WpfControls.Controls
{
    public partial class CtrlAdresse : IEditableData, IClickSupport, IDisposable
    {
        /// <summary>
        /// Created once in the constructor and used by every member afterwards.
        /// </summary>
        [NotNull]
        private readonly CtrlAdresseViewModel _model;

        /// <summary>
        /// Raised to ask the host to close this control; Close, Delete and CloseForderungAusgeben
        /// invoke it.
        /// </summary>
        public EventHandler<EventArgs> CloseClick;
        /// <summary>
        /// Once set, CanClose returns true without checking for changes, so a requested close does
        /// not prompt again.
        /// </summary>
        private bool _closeForderungAusgegeben;

        public CtrlAdresse()
            {
                // The wait cursor covers XAML and view model construction; the finally block
                // restores the default even if construction throws.
                Mouse.OverrideCursor = Cursors.Wait;

                try
                {
                    InitializeComponent();

                    // Model
                    _model = new CtrlAdresseViewModel();

                    DataContext = _model;

                    // Hooks the view model's question, exception and deletion events; RemoveEvents
                    // in Dispose unhooks the same three handlers.
                    AddEvents(_model);
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                }
            }

        public int GetId()
        {
            return _model.Adresse.Id;
        }

        public void SetMoveVisible(bool visible)
        {
            _model.SetMoveVisible(visible);
        }

        public void Dispose()
        {
            Logger.Log("CtrlAdresse.Dispose()");
            // Raising the indent level nests the log lines of the child disposals under this entry
            // until the matching decrement.
            Logger.IndentLevel++;

            // Child controls are disposed only if they exist.
            CtrlDokumenten?.Dispose();
            CtrlInfos?.Dispose();
            _model.Dispose();

            RemoveEvents(_model);

            Logger.IndentLevel--;
            Logger.Log("CtrlAdresse.Dispose()-finisch");
        }

        public void SetMenü(RibbonTabItem tab)
        {
            // Hands the host's ribbon tab to the embedded ribbon, if one exists.
            MyRibbon?.SetRibbon(tab);
        }

        public void AktivateMenü(bool aktivate)
        {
            _model.RibbonVisible = aktivate;
        }

        /// <summary>
        /// Dispatches ribbon commands by the Id of the ButtonTool that was clicked. Handled
        /// commands reactivate this control's pane afterwards. A MenuTool with Id Speichern saves
        /// and then reloads. Any exception is shown in a message box instead of propagating to the
        /// ribbon.
        /// </summary>
        public void Menü_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var isVisual = true;
                if (sender is ButtonTool menuItem)
                {
                    switch (menuItem.Id)
                    {
                        case "Drucken":
                            if (_model.Adresse != null)
                            {
                                DlgPrintAdressen.ShowMe(Window.GetWindow(this), _model.Adresse.Id);
                            }

                            break;
                        case "SpeichernUndSchließen":
                            // Closes only after a successful save; a rejected or failed save
                            // leaves the control open.
                            if (SaveData())
                            {
                                CloseForderungAusgeben();
                            }

                            break;
                        case "Landkarte":
                            ShowMap();
                            break;
                        case "Routenplan":
                            ShowRoutePlan();
                            break;
                        case "NewAdresse":
                            // Passing null starts a new address, after LoadData has asked through
                            // CanClose about unsaved changes to the current one.
                            LoadData(null);
                            break;
                        case "Delete":
                            Delete();
                            break;
                        case "Anreden2":
                            DlgAnreden.ShowMe(Window.GetWindow(this));
                            break;
                        default:
                            // Clearing isVisual keeps the pane from being activated for commands
                            // that this control does not handle itself.
                            isVisual = false;
                            // Unknown commands go to the main window when it also implements
                            // IClickSupport; otherwise they are ignored.
                            if (Global.MainWindow is IClickSupport mainWindow)
                            {
                                mainWindow.Menü_Click(sender, e);
                            }

                            break;
                    }
                }
                else if (sender is MenuTool menuTool)
                {
                    switch (menuTool.Id)
                    {
                        case "Speichern":
                            // Passing true reloads the saved address, so the form shows the stored
                            // values.
                            SaveData(true);
                            break;
                    }
                }

                if (isVisual)
                    VisualHelper.ActivatePane(this);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        public void FillWohnungAdresse(int wohnungId)
        {
            _model.FillWohnungAdresse(wohnungId);
        }

        #region Events

        private void AddEvents([NotNull] CtrlAdresseViewModel model)
        {
            model.FrageMessage += Model_FrageMessage;
            model.ExceptionPassiert += Model_ExceptionPassiert;
            model.AktivAdresseDeleted += Model_AktivAdresseDeleted;
        }

         public void Close()
         {
             // Raises CloseClick only when CanClose allows it: nothing changed, the user chose No,
             // or the user chose Yes and the save succeeded.
             if (CanClose())
             {
                 CloseClick?.Invoke(this, EventArgs.Empty);
             }
         }

         public bool SaveData()
         {
             // Saves without reloading and reports whether the save happened.
             return SaveData(false);
         }

         public void CloseOhneFrage()
         {
             // Requests the close directly and skips the unsaved-changes question.
             CloseForderungAusgeben();
         }

         public string Text => "Adresse";

         private void CheckBoxHauptkonto_Click(object sender, [NotNull] RoutedEventArgs e)
        {
            try
            {
                // Only a CheckBox whose Tag holds an int bank account id sets that account as
                // Hauptkonto; any other source is ignored.
                if (e.OriginalSource is System.Windows.Controls.CheckBox chk)
                {
                    var tag = chk.Tag;

                    // ohne diese Prüfungen werden auch beim Binden ein Event aufgerufen!
                    if (tag is int bankkontoId)
                    {
                        _model.SetHauptkonto(bankkontoId);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void RemoveEvents([NotNull] CtrlAdresseViewModel model)
        {
            model.FrageMessage -= Model_FrageMessage;
            model.ExceptionPassiert -= Model_ExceptionPassiert;
            model.AktivAdresseDeleted -= Model_AktivAdresseDeleted;
        }

        /// <summary>
        /// Handles the deletion of the shown address by warning the user and then closing through
        /// CloseForderungAusgeben, so CanClose does not offer to save a deleted record.
        /// </summary>
        private void Model_AktivAdresseDeleted(object sender, EventArgs e)
        {
            Logger.Log("CtrlAdresse.Model_AktivAdresseDeleted()");
            Logger.IndentLevel++;

            MessageBoxEx.Show(Window.GetWindow(this), "Diese Adresse wurde gerade gelöscht. Die Adressmaske wird geschlossen."
                , "Adresse wurde gelöscht", MessageBoxButton.OK, MessageBoxImage.Warning);

            CloseForderungAusgeben();
            Logger.IndentLevel--;
            Logger.Log("CtrlAdresse.Model_AktivAdresseDeleted()-Finisch");
        }

        private void Model_ExceptionPassiert(object sender, [NotNull] ExceptionEventArgs e)
        {
            ShowException(e.Exception);
        }

        /// <summary>
        /// Answers the view model's question synchronously by writing the MessageBoxResult as an
        /// int into e.IntResult, where the raiser can read it once the event call returns.
        /// </summary>
        private void Model_FrageMessage(object sender, [NotNull] FrageEventArgs e)
        {
            var result = MessageBoxEx.Show(Window.GetWindow(this), e.Message, e.Header, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            e.IntResult = (int)result;
        }

        #endregion Events

        #region Aktionen - Action

        public void ShowMap()
        {
            _model.ShowMap();
        }

        public void ShowRoutePlan()
        {
            _model.ShowRouteplan();
        }

        /// <summary>
        /// Public load entry that asks CanClose first, so cancelling keeps the current data.
        /// Loading runs under the wait cursor, and any error is shown instead of thrown.
        /// </summary>
        public void LoadData(int? adresseId)
        {
            Logger.Log("CtrlAdresse.LoadData()");
            Logger.IndentLevel++;

            try
            {
                if (CanClose())
                {
                    Mouse.OverrideCursor = Cursors.Wait;

                    LoadData_(adresseId);
                }
            }
            catch (Exception e)
            {
                ShowException(e);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

            Logger.IndentLevel--;
            Logger.Log("CtrlAdresse.LoadData()-finisch");
        }

        private void LoadData_(int? adresseId)
        {  // Daten für das Formular aus den Tabellen holen

            // The view model is loaded first, so the note passed to CtrlInfos below comes from the
            // freshly loaded address.
            _model.LoadData(adresseId);

            // Info entries and documents are loaded for the same id; null gives them the empty
            // state of a new address.
            CtrlInfos?.SetData(InfoTyp.Adresse, adresseId);

            CtrlInfos?.SetBemerkung(_model.Adresse?.Notiz);
            CtrlDokumenten?.LoadDokuments(InfoTyp.Adresse, adresseId);
        }

        public bool SaveData(bool mitLoad)
        {

            // Reloads only when the save succeeded and the address has an id; for example, saving
            // address 5 with mitLoad true ends in LoadData_(5).
            if (SaveData_())
            {
                if (mitLoad)
                {
                    var adresseId = _model.Adresse?.Id;
                    if (adresseId != null) LoadData_(adresseId);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true when a close was already requested or nothing changed. Otherwise the user
        /// decides: Yes returns the result of saving, No discards the changes and returns true, and
        /// Cancel returns false. The check runs DataChanged, which copies the note text into the
        /// address first.
        /// </summary>
        public bool CanClose()
        {
            Logger.Log("CtrlAdresse.CanClose()");
            Logger.IndentLevel++;

            if (!_closeForderungAusgegeben)
            {
                if (DataChanged())
                {

                    var result = MessageBoxEx.Show(Window.GetWindow(this), "Daten in diesem Formular wurden geändert. Möchten Sie die Daten speichern?",
                        "Adresse", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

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

            Logger.IndentLevel--;
            Logger.Log("CtrlAdresse.CanClose()-finisch");
            return true;
        }

        public void Delete()
        {
            try
            {
                // Raises CloseClick directly, and only when the view model reports that it deleted
                // the address; errors are shown under the caption Adresse löschen.
                var ok = _model.LöscheAdresse();
                if (ok)
                {
                    CloseClick?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception e)
            {
                ShowException(e, "Adresse löschen");
            }
        }

        #endregion aktion

        #region Speichern

        /// <summary>
        /// Returns false without touching the database when no address is loaded, CtrlInfos is
        /// missing or DataOk rejects the input. Any exception rolls back an open transaction, is
        /// shown to the user and yields false, so callers see only the bool.
        /// </summary>
        private bool SaveData_()
        {
            var database = Global.Database;

            try
            {
                var model = _model;

                Mouse.OverrideCursor = Cursors.Wait;
                BtnOk?.Focus(); // für Ändern von Controls

                var adresse = model.Adresse;
                var ctrlInfos = CtrlInfos;

                if (adresse != null && ctrlInfos != null && DataOk())
                {
                    if (database == null) throw new NullReferenceException("database");
                    database.BeginTransaction();

                    // Read before model.SaveData runs, so that for a new address the id found
                    // after the save is handed to CtrlInfos and its entries are stored with the
                    // new address.
                    var isInsert = adresse.EditState == EditState.New;

                    // The note is edited in CtrlInfos and copied into the address before the
                    // address is saved.
                    adresse.Notiz = ctrlInfos.GetBemerkung();

                    model.SaveData(database);

                    var adresseId = adresse.Id;
                    if (isInsert)
                    {
                        ctrlInfos.SetId(adresseId);
                    }

                    ctrlInfos.SaveData();

                    // Commits only after both the address and the info data are saved, so a
                    // failure in either falls into the catch and rolls back both.
                    database.Commit();

                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                // A rollback is needed only once BeginTransaction has run; failures before it,
                // such as in DataOk, leave no transaction open.
                if (database != null && database.TransactionIsOpen()) database.Rollback();
                ShowException(e, "Fehler beim Speichern der Adresse");
                return false;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private bool DataOk()
        {
            if (_model == null) throw new NullReferenceException("_model");
            // Validation of the input is left entirely to the view model.
            var ok = _model.DataOk();
            return ok;
        }

        /// <summary>
        /// Returns false when either the address or CtrlInfos is missing; otherwise reports a
        /// change in either one.
        /// </summary>
        public bool DataChanged()
        {
            var hasChanged = false;

            if (_model == null) throw new NullReferenceException("_model");
            var adresse = _model.Adresse;
            var ctrlInfos = CtrlInfos;
            if (adresse != null && ctrlInfos != null)
            {
                BtnOk?.Focus(); // für Ändern von Controls
                // Copying the note first lets an edited note count as a change of the address.
                adresse.Notiz = ctrlInfos.GetBemerkung();

                // Both checks run before they are combined, so CtrlInfos.DataChanged is called
                // even when the address already changed.
                var changed1 = _model.DataChanged();
                var changed2 = ctrlInfos.DataChanged();

                hasChanged = changed1 || changed2;
            }

            return hasChanged;
        }

        #endregion Speichern

        #region Blättern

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

        /// <summary>
        /// Asks CanClose before leaving the current address, then loads the one the view model
        /// returns for moveType. A null result leaves the current address loaded.
        /// </summary>
        private void Move(MoveType moveType)
        {
            try
            {
                if (CanClose())
                {
                    Mouse.OverrideCursor = Cursors.Wait;

                    var adresse = _model.GetAdresseToMove(moveType);
                    if (adresse != null)
                    {
                        LoadData_(adresse.Id);
                    }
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

        private void CloseForderungAusgeben()
        {
            Logger.Log("CtrlAdresse.CloseForderungAusgeben()");
            Logger.IndentLevel++;

            // The flag is set before CloseClick is raised, so if the host calls CanClose while
            // handling the event, CanClose returns true without prompting.
            _closeForderungAusgegeben = true;
            CloseClick?.Invoke(this, EventArgs.Empty);

            Logger.IndentLevel--;
            Logger.Log("CtrlAdresse.CloseForderungAusgeben()-finisch");
        }

        #endregion blättern

        #region Close

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            Logger.Log("CtrlAdresse.BtnOk_OnClick()");
            Logger.IndentLevel++;

            try
            {
                // Saves without reloading, since the control closes right after a successful save.
                if (SaveData_())
                {
                    CloseForderungAusgeben();
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }

            Logger.IndentLevel--;
            Logger.Log("CtrlAdresse.BtnOk_OnClick()-finisch");
        }

        private void BtnAbbrechen_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Discards any changes: the close flag keeps CanClose from offering to save them.
                CloseForderungAusgeben();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        #endregion close

        #region Buttons

        private void BtnFreeAnredenBauen(object sender, RoutedEventArgs e)
        {
            try
            {
                // Errors are shown under the caption Freie Anreden bauen.
                _model.BaueFreieAnreden();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Freie Anreden bauen");
            }
        }

        private void Email1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_model.Adresse != null)
                {
                    EmailÖffnen(_model.Adresse.Email1);
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Builds the URI as "mailto:" followed by the stored value; a null value gives a bare
        /// "mailto:". A false result from StartProcess shows an error box.
        /// </summary>
        private void EmailÖffnen(string email)
        {
            try
            {
                if (!ProcessHelper.StartProcess("mailto:" + email))
                {
                    MessageBoxEx.Show(Window.GetWindow(this), "Konnte Mail nicht erstellen!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// The stored web value goes to StartProcess unchanged; callers skip null values.
        /// </summary>
        private void InternetÖffnen([NotNull] string http)
        {
            try
            {
                if (!ProcessHelper.StartProcess(http))
                {
                    MessageBoxEx.Show(Window.GetWindow(this), "Konnte Webseite nicht öffnen!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void EmailGeschäft(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_model.Adresse != null)
                {
                    EmailÖffnen(_model.Adresse.EmailGeschäftlich1);
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void Email2(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_model.Adresse != null)
                {
                    EmailÖffnen(_model.Adresse.Email2);
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void Email2Geschäft(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_model.Adresse != null) EmailÖffnen(_model.Adresse.EmailGeschäftlich2);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnInternet2(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_model.Adresse?.Web2 != null) InternetÖffnen(_model.Adresse.Web2);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnInternet(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_model.Adresse?.Web1 != null) InternetÖffnen(_model.Adresse.Web1);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        #endregion Buttons

        #region Bankkonto

        private void BtnAddBankkonto(object sender, RoutedEventArgs e)
        {
            try
            {
                // An address still in EditState.New is refused with an exception asking the user
                // to save first; the catch shows it under the caption Bankkonto hinzufügen.
                if (_model.Adresse?.Original != null)
                {
                    if (_model.Adresse.Original.EditState == EditState.New)
                    {
                        throw new ApplicationException("Speichern Sie bitte erst die Adresse!");
                    }

                    DlgBankkonto.BankkontoAnlegen(Window.GetWindow(this), _model.Adresse.Id, false); // false wegen read only
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Bankkonto hinzufügen");
            }
        }

        private void BtnDeleteBankkonto(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.BankkontoLöschen();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Bankkonto löschen");
            }
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens the bank account currently selected in the view model for editing.
                if (_model.Bankkonto != null)
                {
                    DlgBankkonto.BankkontoEditieren(Window.GetWindow(this), _model.Bankkonto.Id, false); // false wegen read only
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Bankkonto bearbeiten");
            }
        }

        #endregion

        #region Vertrag

        /// <summary>
        /// Opens the owner or tenant view in the main window, depending on the runtime type of
        /// Vertrag.Original; any other type does nothing.
        /// </summary>
        private void Vertrag_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (_model.Vertrag != null)
                {
                    if (Global.MainWindow is IMainMenu mainWindow)
                    {
                        if (_model.Vertrag.Original is Eigentümer eigentümer)
                        {
                            mainWindow.ShowEigentümer(eigentümer);
                        }
                        else if (_model.Vertrag.Original is Mieter mieter)
                        {
                            mainWindow.ShowMieter(mieter);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        #endregion

        #region Hilfe

        private void ShowHelp()
        {
            Hilfe.Show(_model.GetHilfeId());
        }

        private void CtrlAdresse_OnKeyDown(object sender, [NotNull] System.Windows.Input.KeyEventArgs e)
        {
            // F1 is marked handled so it goes no further up the tree, then help opens for the id
            // the view model supplies.
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }
        }

        #endregion

        #region Fehler - Message
        /// <summary>
        /// Shows the exception in a dialog owned by this control's window; the caption defaults to
        /// Fehler.
        /// </summary>
        private void ShowException(Exception ex, string caption = "Fehler")
        {
            MessageBoxEx.ShowException(Window.GetWindow(this), ex, caption);
        }

        #endregion fehler - message
    }
}
