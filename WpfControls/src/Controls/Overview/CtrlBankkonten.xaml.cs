/*
 * Lists bank accounts in a WPF overview control bound to a BankkontenViewModel, which is created
 * and loaded in the constructor. Ribbon buttons are dispatched by Id in Menü_Click, and ids it
 * does not know are forwarded to the main window. Editing opens the selected account through the
 * main window. Deletion happens here: it asks for confirmation, checks through BankkontoHelper
 * that the account is unused, then marks it Deleted and saves it through a BankkontenManager. No
 * view model events are subscribed, so Dispose only disposes the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Ribbon;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.Interfaces;
using Lib.Manager;
using Lib.Model;
using Lib.Tasks;
using Lib.ViewModels;
using Lib.ViewModels.DataOverview;
using WpfControls.Helpers;
using WpfElements;

// ReSharper disable AssignNullToNotNullAttribute

namespace WpfControls.Controls.Overview
{
    /// <summary>
    /// Interaction logic for CtrlBankkonten.xaml
    /// </summary>
    public partial class CtrlBankkonten : IClickSupport, IDisposable
    {
        [NotNull]
        private readonly BankkontenViewModel _model;
        
        /// <summary>
        /// A public delegate field raised by the Schließen button and by the close button; it is a
        /// no-op when no one has subscribed.
        /// </summary>
        public EventHandler<EventArgs> CloseClick;
      
        public CtrlBankkonten()
        {
            // The wait cursor stays up through the first Refresh and is reset in finally even if
            // loading fails.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                InitializeComponent();
                _model = new BankkontenViewModel();
                DataContext = _model;
                _model.Refresh();
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        public void Dispose()
        {
            try
            {
                // A failure while disposing is shown instead of propagating.
                _model.Dispose();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }

        public void SetMenü(RibbonTabItem tab)
        {
            MyRibbon?.SetRibbon(tab);
        }

        public void AktivateMenü(bool aktivate)
        {
            if (_model == null) throw new NullReferenceException("_model");
            _model.RibbonVisible = aktivate;
        }

        public void Menü_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only ButtonTool senders carry an Id; any other sender is ignored.
                ButtonTool button = sender as ButtonTool;
                if (button != null)
                {
                    // Wenn die Fenster von Kategorie Hauptfenster gesteuert werden
                    switch (button.Id)
                    {
                        case "Schließen":
                            CloseClick?.Invoke(this, EventArgs.Empty);
                            break;
                        case "Delete":
                            Delete();
                            VisualHelper.ActivatePane(this);
                            break;
                        case "Edit":
                            Edit();
                            break;
                        default:
                            // Ids this control does not handle go to the main window, if it
                            // implements IClickSupport.
                            IClickSupport main = Global.MainWindow as IClickSupport;
                            main?.Menü_Click(sender, e);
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
        /// Runs only with a selection and a Yes answer. An ApplicationException is shown with a
        /// delete-specific caption; any other exception falls through to the generic handler in
        /// Menü_Click.
        /// </summary>
        private void Delete()
        {
            var bankkonto = GetSelectedBankkonto();
            if (bankkonto != null)
            {
                if (MessageBoxEx.Show(Window.GetWindow(this), "Soll die aktuelle Bankverbindung wirklich gelöscht werden?", "Bankverbindung löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    try
                    {
                        var man = new BankkontenManager(Global.Database);
                        // When the helper reports the account as in use, nothing is changed or
                        // saved here.
                        if (BankkontoHelper.BankkontoNotInUse(Global.Database, bankkonto))
                        {
                            // Deletion is expressed as an edit state, and the following Update
                            // call persists it through the manager.
                            bankkonto.EditState = EditState.Deleted;
                            man.Update(bankkonto);
                        }
                    }
                    catch (ApplicationException ex)
                    {
                        ShowException(ex, "Bankkonto löschen");
                    }
                }
            }
        }

        /// <summary>
        /// Opening is delegated to the main window by Id; nothing happens without a selection.
        /// </summary>
        private void Edit()
        {
            var bankkonto = GetSelectedBankkonto();
            if (bankkonto != null)
            {
                var main = Global.MainWindow as IMainMenu;
                main?.ShowBankkonto(bankkonto.Id);
            }
        }

        private Bankkonto GetSelectedBankkonto()
        {
            if (_model == null) throw new NullReferenceException("_model");
            // Null when no row is selected; otherwise the domain object behind the row.
            return _model.SelectedItem?.Original;
        }

        private void DataGrid_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A double-click with no selected row does nothing.
                if (_model.SelectedItem != null)
                {
                    Edit();
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }

        #region Event Handlers

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                CloseClick?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }

        private void BtnExport_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Exports the grid's rows through the shared Excel helper; errors are shown, not
                // thrown.
                ExcelExportHelper.ExportGrid(DataGrid);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }

        #endregion

        /// <summary>
        /// Fehler anzeigen. Innerhalb von Window/catch aufrufen.
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="caption"></param>
        private void ShowException(Exception ex, string caption = "Fehler")
        {
            MessageBoxEx.ShowException(Window.GetWindow(this), ex, caption);
        }

        private void ShowHelp()
        {
            Hilfe.Show(Lib.Enums.HilfeId.Bankkonten);
        }

        /// <summary>
        /// Reacts on key up, not key down; F1 opens help and marks the key handled.
        /// </summary>
        private void CtrlBankkonten_OnKeyUp(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }

        }


    }
}
