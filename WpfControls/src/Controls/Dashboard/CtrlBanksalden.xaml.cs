/*
 * Shows the bank balances from BanksaldenViewModel, which is loaded once in the constructor
 * through Refresh. Double-clicking a row opens the print dialog for the bank account of that
 * balance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter.Events;
using Lib.Annotations;
using Lib.ViewModels.frmDashboard;
using WpfControls.Forms;
using WpfElements;

namespace WpfControls.Controls.Dashboard
{
    /// <summary>
    /// Interaction logic for CtrlBanksalden.xaml
    /// </summary>
    public partial class CtrlBanksalden : IDisposable
    {
        [NotNull]
        private readonly BanksaldenViewModel _model;

        public CtrlBanksalden()
        {
            InitializeComponent();
            _model = new BanksaldenViewModel();
            DataContext = _model;
            // Refresh runs outside any try block, so a failure here propagates out of the
            // constructor.
            _model.Refresh();
        }

        private void Control_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The null-conditional check skips the dialog both when nothing is selected and
                // when the selected balance has no Bankkonto.
                if (_model.SelectedSaldo?.Bankkonto!=null)
                {
                    DlgPrintBankkonto.ShowMe(Window.GetWindow(this), _model.SelectedSaldo.Bankkonto.Id);
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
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

        private void ShowException(Exception ex, string caption = @"Fehler")
        {
            MessageBoxEx.ShowException(Window.GetWindow(this), ex, caption);
        }
    }
}
