/*
 * Shows the BwAuswertung entries from BwAuswertungenViewModel, which are refreshed once on
 * construction and again on every LoadData call. Double-clicking a row asks the main window to
 * open the Bwa for that row's building.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter.Events;
using Lib;
using Lib.Annotations;
using Lib.Interfaces;
using Lib.ViewModels.frmDashboard;
using WpfElements;

namespace WpfControls.Controls.Dashboard
{
    public partial class CtrlBwAuswertung : IDisposable
    {
        [NotNull]
        private readonly BwAuswertungenViewModel _model;

        public CtrlBwAuswertung()
        {
            InitializeComponent();
            _model = new BwAuswertungenViewModel();
            DataContext = _model;
            // Unlike the call in LoadData, this first Refresh is not wrapped, so an exception from
            // it propagates out of the constructor.
            _model.Refresh();
        }

        public void Dispose()
        {
            try
            {
                _model.Dispose();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        public void LoadData()
        {
            try
            {
                // Errors during a reload are shown in a message box instead of being thrown to the
                // caller of LoadData.
                _model.Refresh();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void Control_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (_model.SelectedBwAuswertung?.Gebäude != null )
                {
                    // The open only happens when Global.MainWindow implements IMainMenu. Otherwise
                    // the double-click does nothing, just as it does when nothing is selected or
                    // the selection has no Gebäude.
                    if (Global.MainWindow is IMainMenu mw)
                    {
                        mw.OpenBwa(_model.SelectedBwAuswertung.Gebäude.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void ShowException(Exception ex, string caption = @"Fehler")
        {
            MessageBoxEx.ShowException(Window.GetWindow(this), ex, caption);
        }
    }
}
