/*
 * Lists addresses in a WPF overview control backed by an AdressenViewModel. The constructor
 * creates the view model, subscribes to its question and exception events, binds it as DataContext
 * and loads its data. Ribbon buttons arrive in Menü_Click and are dispatched by their Id. Ids this
 * control does not know are forwarded to the main window. Editing and double-click open the
 * selected address through the main window by its Id. Dispose unsubscribes the handlers before
 * disposing the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Ribbon;
using Lib;
using Lib.Events;
using Lib.Interfaces;
using Lib.Model;
using Lib.Tasks;
using Lib.ViewModels;
using Lib.ViewModels.DataOverview;
using Lib.Annotations;
using WpfControls.Forms;
using WpfControls.Helpers;
using WpfElements;

// ReSharper disable AssignNullToNotNullAttribute

namespace WpfControls.Controls.Overview
{
    /// <summary>
    /// Interaction logic for CtrlAdressen.xaml
    /// </summary>
    public partial class CtrlAdressen : IClickSupport, IDisposable
    {
        /// <summary>
        /// Assigned once in the constructor; every selection lookup, ribbon toggle and delete goes
        /// through it.
        /// </summary>
        private readonly AdressenViewModel _model;
    

        /// <summary>
        /// A public delegate field rather than an event; both the Schließen ribbon button and the
        /// close button raise it, and it does nothing while no one has subscribed.
        /// </summary>
        public EventHandler<EventArgs> CloseClick;
  
        public CtrlAdressen()
        {
            // The wait cursor covers layout and the first data load; the finally block resets it
            // even when InitializeComponent or Refresh throws.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                InitializeComponent();

                _model = new AdressenViewModel();
                
                // Subscribed before Refresh, so a question or exception the view model raises
                // while loading already reaches these handlers.
                AddEvents(_model);
                DataContext = _model;
                _model.Refresh();
            }
            finally 
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void AddEvents(AdressenViewModel model)
        {
            model.FrageMessage += Model_FrageMessage;
            model.ExceptionPassiert += Model_ExceptionPassiert;
        }

        /// <summary>
        /// Must stay the exact mirror of AddEvents, otherwise the view model keeps a reference to
        /// this control after Dispose.
        /// </summary>
        private void RemoveEvents(AdressenViewModel model)
        {
            model.FrageMessage -= Model_FrageMessage;
            model.ExceptionPassiert -= Model_ExceptionPassiert;
        }

        private void Model_FrageMessage(object sender, FrageEventArgs e)
        {
            // The answer travels back to the view model through e.IntResult as the
            // MessageBoxResult cast to int, for example Yes gives 6, No gives 7 and Cancel gives
            // 2.
            var result = MessageBoxEx.Show(Window.GetWindow(this), e.Message, e.Header, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            e.IntResult = (int) result;
        }

        private void Model_ExceptionPassiert(object sender, ExceptionEventArgs e)
        {
            ShowException(e.Exception);
        }


        /// <summary>
        /// Errors during cleanup are shown in a message box instead of being thrown to the caller.
        /// </summary>
        public void Dispose()
        {
            try
            {
                RemoveEvents(_model);
                _model.Dispose();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Returns the domain object wrapped by the selected row, or null when no row is selected.
        /// </summary>
        private Adresse GetSelectedAdresse()
        {
            if (_model == null) throw new NullReferenceException("_model");
            return _model.SelectedItem?.Original;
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

        /// <summary>
        /// Non-ButtonTool senders are ignored, and any exception from a command is shown rather
        /// than rethrown.
        /// </summary>
        public void Menü_Click(object sender, RoutedEventArgs e)
        {
            try
            {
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
                            _model.Delete();
                            VisualHelper.ActivatePane(this);
                            break;
                        case "Edit":
                            ShowAdresse();
                            break;
                        case "AdressenImportieren":
                            DlgCsvImportAdressen.ShowMe(Window.GetWindow(this));
                            break;
                        default:
                            // Shared commands such as navigation are handled by the main window;
                            // if it does not implement IClickSupport, the click is dropped.
                            IClickSupport main = Global.MainWindow as IClickSupport;
                            main?.Menü_Click(sender, e);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Without a selection nothing happens; otherwise the main window opens the address by its
        /// Id.
        /// </summary>
        private void ShowAdresse()
        {
            var adr = GetSelectedAdresse();
            if (adr != null)
            {
                var main = Global.MainWindow as IMainMenu;
                main?.ShowAdresse(adr.Id);

            }
        }



        private void DataGrid_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (_model.SelectedItem != null)
                {
                    ShowAdresse();
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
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
                ShowException(ex);
            }
        }

        private void BtnExport_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ExcelExportHelper.ExportGrid(DataGrid);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        #endregion

        private void ShowHelp()
        {
            Hilfe.Show(Lib.Enums.HilfeId.Adressen);
        }

        private void CtrlAdressen_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            // Every key press is logged, not only F1.
            Logger.Log("CtrlAdressen_OnKeyDown()");
            if (e.Key == Key.F1)
            {
                // Marking the key handled keeps F1 from being processed again by parent elements.
                e.Handled = true;
                ShowHelp();
            }
        }

        /// <summary>
        /// Fehler anzeigen. Innerhalb von Window/catch aufrufen.
        /// </summary>
        /// <param name="ex"></param>
        private void ShowException(Exception ex)
        {
            MessageBoxEx.ShowException(Window.GetWindow(this), ex, "Fehler");
        }
    }
}
