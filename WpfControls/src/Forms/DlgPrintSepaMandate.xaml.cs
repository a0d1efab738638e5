/*
 * Dialog that prints SEPA mandates, either the one it was opened with or a list, depending on
 * radio buttons in the window. Drucken calls CreateReport, which turns the checked options into
 * SepamandatDruckOptionen through GetOptionen. It then passes them to
 * ReportHelper.ProcessSepamandate. The window closes only if that succeeds; otherwise the error is
 * shown and the dialog stays open. The help topic for F1 is chosen by the view model.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lib.Annotations;
using Lib.Enums;
using Lib.Model;
using Lib.Parameters;
using Lib.ViewModels.Druck;
using WpfElements;

namespace WpfControls.Forms
{
    public partial class DlgPrintSepaMandate
    {
        [NotNull]
        private readonly SepamandateDruckViewModel _model;

        public DlgPrintSepaMandate([NotNull] SepaMandat sepaMandat, bool istListDruck)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                InitializeComponent();

                CtrlDrucken.Drucken += Drucken;
                CtrlDrucken.Ini("SEPA Mandat", "Abbrechen");

                _model = new SepamandateDruckViewModel(sepaMandat, istListDruck);
                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void Drucken(object sender, EventArgs eventArgs)
        {
            try
            {
                CreateReport(false);
                Close();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void CreateReport(bool design)
        {
            var optionen = GetOptionen();

            // A missing report throws here; Drucken catches it, shows it and leaves the window
            // open.
            if (CtrlDrucken?.Model.Report == null) throw new NullReferenceException(nameof(CtrlDrucken.Model.Report));
            Helpers.ReportHelper.ProcessSepamandate(this, CtrlDrucken.Model.Report, design, optionen);
        }

        [NotNull]
        private SepamandatDruckOptionen GetOptionen()
        {
            // Choosing the current mandate sets MandatId and skips all other scope options; any
            // other choice leaves MandatId null.
            var optionen = new SepamandatDruckOptionen
            {
                MandatId = OptAktuell.IsChecked == true ? _model.SepaMandat.Id : (int?) null
            };

            if (optionen.MandatId == null)
            {
                // Only one branch applies: the person option copies both the tenant and the owner
                // id from the mandate, while the list options set Typ. Example: with OptGedruckte
                // checked, MandatId stays null, Typ is GedruckteListung and no person id is set.
                // With no option checked, all fields keep their defaults.
                if (OptPerson.IsChecked == true)
                {
                    optionen.MieterId = _model.SepaMandat.MieterId;
                    optionen.EigentümerId = _model.SepaMandat.EigentümerId;
                }
                else if (OptAlle.IsChecked == true)
                    optionen.Typ = SepamandatDruckOptionen.Listtyp.Jahreslistung;
                else if (OptGedruckte.IsChecked == true)
                    optionen.Typ = SepamandatDruckOptionen.Listtyp.GedruckteListung;
                else if (OptUngedruckte.IsChecked == true)
                    optionen.Typ = SepamandatDruckOptionen.Listtyp.UngedruckteListung;
            }

            // Setting the print date does not depend on the chosen scope, so it also applies when
            // a single mandate is printed.
            if (ChkDruckdatumSetzen.IsChecked == true)
            {
                optionen.SetPrintDate = true;
            }

            return optionen;
        }

        private void ShowHelp()
        {
            global::WpfControls.Hilfe.Show(_model.GetHilfeId());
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
