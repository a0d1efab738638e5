/*
 * Code-behind for the list of Vorgänge: it creates a VorgängeViewModel, hooks its exception and
 * cursor events, calls Ini and then binds it as DataContext. Ribbon buttons Schließen, Delete and
 * Edit are handled here, and any other button ID is forwarded to the main window when it
 * implements IClickSupport. Opening a Vorgang, by Edit or by double-click, hands the selected id
 * to the main window's IMainMenu.ShowVorgang. The view holds no edits of its own, so CanClose and
 * SaveData always return true.
 */
using System;
using System.Windows;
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
using WpfControls.Helpers;
using WpfElements;

namespace WpfControls.Controls
{
    public partial class CtrlVorgänge : IClickSupport, IDisposable
    {
        public event EventHandler<EventArgs> CloseClick;

        private readonly VorgängeViewModel _model;

        public CtrlVorgänge()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                InitializeComponent();

                _model = new VorgängeViewModel();
                // Subscribed before Ini so exceptions and cursor changes raised during Ini already
                // reach this view.
                _model.ExceptionPassiert += _model_ExceptionPassiert;
                _model.CursorChanged += _model_CursorChanged;
                _model.Ini();
                DataContext = _model;
            }
            finally
            {
                // Clears the override cursor after construction, also ending any wait cursor the
                // model set through CursorChanged during Ini.
                Mouse.OverrideCursor = null;
            }
        }

        public void Menü_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only ButtonTool senders are handled; other tools are ignored.
                var b = sender as ButtonTool;
                if (b != null)
                {
                    switch (b.Id)
                    {
                        case "Schließen":
                            CloseClick?.Invoke(this, EventArgs.Empty);
                            break;
                        case "Delete":
                            Delete();
                            // Runs whether or not the user confirmed the delete.
                            VisualHelper.ActivatePane(this);
                            break;
                        case "Edit":
                            ShowVorgang();
                            break;
                        default:
                            // Unknown IDs go to the main window, if it implements IClickSupport,
                            // with the original sender and arguments.
                            var ev = Global.MainWindow as IClickSupport;
                            ev?.Menü_Click(sender, e);
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                ShowException(exception);
            }
        }

        public void AktivateMenü(bool aktivate)
        {
            _model.RibbonVisible = aktivate;
        }

        public void SetMenü(RibbonTabItem tab)
        {
            MyRibbon.SetRibbon(tab);
        }

        public bool CanClose()
        {
            return true;
        }

        public void Close()
        {
            if (CanClose())
            {
                CloseClick?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool SaveData()
        {
            return true;
        }

        public void Dispose()
        {
            _model.Dispose();
        }

        private void _model_CursorChanged(object sender, BoolEventArgs e)
        {
            // true sets the wait cursor; false removes the override.
            Mouse.OverrideCursor = e.Value ? Cursors.Wait : null;
        }

        private void BtnPrevious_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.Previous();
            }
            catch (Exception exception)
            {
                ShowException(exception);
            }
        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.Next();
            }
            catch (Exception exception)
            {
                ShowException(exception);
            }
        }

        private void DataGridVorgänge_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ShowVorgang();
            }
            catch (Exception exception)
            {
                ShowException(exception);
            }
        }

        private void Delete()
        {
            // Nothing is asked or deleted without a selected Vorgang; after a Yes the model's
            // Delete acts on its own selection.
            var vorgang = GetSelectedVorgang();

            if (vorgang != null)
            {
                const string question = "Soll der aktuelle Vorgang wirklich gelöscht werden?";
                if (MessageBoxEx.Show(Window.GetWindow(this), question,
                        "Vorgang löschen", MessageBoxButton.YesNo, MessageBoxImage.Question)
                    == MessageBoxResult.Yes)
                {
                    _model.Delete();
                }
            }
        }

        private void _model_ExceptionPassiert(object sender, ExceptionEventArgs e)
        {
            ShowException(e.Exception);
        }

        private void ShowException(Exception ex, string caption = "Fehler")
        {
            MessageBoxEx.ShowException(Window.GetWindow(this), ex, caption);
        }

        private void FilterZurücksetzen(object sender, RoutedEventArgs e)
        {
            // Resets the model's filter and clears the grid's record filters, so the two stay in
            // step.
            _model.IniFilter();
            DataGrid.ClearCustomizations(CustomizationType.RecordFilters);
        }

        private void ShowVorgang()
        {
            var vorgang = GetSelectedVorgang();
            if (vorgang != null)
            {
                var main = Global.MainWindow as IMainMenu;
                // Does nothing when the main window does not implement IMainMenu.
                main?.ShowVorgang(vorgang.Id);
            }
        }

        private Vorgang GetSelectedVorgang()
        {
            // Null when no row is selected.
            return _model.Vorgang?.Original;
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.Vorgänge);
        }

        private void CtrlVorgänge_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // F1 is marked handled, then the Vorgänge help topic opens.
                e.Handled = true;
                ShowHelp();
            }
        }
    }
}
