/*
 * Modal dialog that prints a statement for one bank account over the period Von to Bis held by
 * PrintBankkontoViewModel. ShowMe logs the call and opens the dialog for an owner window. The
 * embedded print control's Drucken event leads to CreateReport. CreateReport hands the selected
 * report, the account id and the period to ReportHelper.ProcessKontoauszug and closes the window
 * only when that returns without error.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.ViewModels.Druck;
using WpfElements;

namespace WpfControls.Forms
{
    public partial class DlgPrintBankkonto
    {
        public static void ShowMe(Window owner, int bankkontoId)
        {
            Logger.Log("DlgPrintBankkonto.ShowMe()");

            var dlg = new DlgPrintBankkonto(bankkontoId)
            {
                Owner = owner
            };

            dlg.ShowDialog();
        }

        [NotNull]
        private readonly PrintBankkontoViewModel _model;

        public DlgPrintBankkonto(int bankkontoId)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                InitializeComponent();

                CtrlDrucken.Drucken += Drucken;
                // Ini sets the report caption and the text of the print control's cancel button.
                CtrlDrucken.Ini("Kontoauszug", "Abbrechen");

                _model = new PrintBankkontoViewModel(bankkontoId);
                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void Drucken(object sender, EventArgs eventArgs)
        {
            // Printing from the control always passes design as false.
            CreateReport(false);
        }

        private void CreateReport(bool design)
        {
            try
            {
                // A missing account or report raises an exception that the catch below turns into
                // an error message, leaving the dialog open.
                if (_model.Bankkonto == null) throw new NullReferenceException("_model.Bankkonto");
                if (CtrlDrucken.Model.Report == null) throw new NullReferenceException(nameof(CtrlDrucken.Model.Report));

                Helpers.ReportHelper.ProcessKontoauszug(this, CtrlDrucken.Model.Report, design, _model.Bankkonto.Id, _model.Von, _model.Bis);
                
                Close();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }
 
        private void ShowHelp()
        {
            global::WpfControls.Hilfe.Show(HilfeId.PrintBankkonto);
        }

        private void Dlg_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }
        }

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }
    }
}
