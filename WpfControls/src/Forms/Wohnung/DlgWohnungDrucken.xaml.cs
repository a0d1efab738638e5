/*
 * Prints apartment reports from a modal dialog. The nested view model holds the chosen layout and
 * scope, which default to the apartment list for all apartments. On OK the dialog asks the view
 * model for print options and a report name, loads that report by name from the global database
 * and passes both to the report helper. Any exception from these steps is shown in a message box
 * and the dialog stays open. F1 opens the help page for apartment printing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.Reports;
using Lib.ViewModels;
using WpfControls.Enums;
using WpfControls.Helpers;

namespace WpfControls.Forms.Wohnung
{
    public partial class DlgWohnungDrucken
    {
        /// <summary>
        /// Created once in the constructor and set as the DataContext, so the bindings and the OK
        /// handler read the same selection.
        /// </summary>
        [NotNull] private readonly MyViewModel _model;

        /// <summary>
        /// Blocks until the dialog is closed. Nothing is returned because printing happens inside
        /// the dialog.
        /// </summary>
        public static void ShowMe(Window owner, [NotNull] Lib.Model.Wohnung wohnung)
        {
            var dlg = new DlgWohnungDrucken(wohnung) { Owner = owner };
            dlg.ShowDialog();
        }


        public DlgWohnungDrucken([NotNull] Lib.Model.Wohnung wohnung)
        {
            InitializeComponent();
            _model = new MyViewModel(wohnung);

            DataContext = _model;
        }


        /// <summary>
        /// The dialog stays open after printing, so several layouts or scopes can be printed in one
        /// session.
        /// </summary>
        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Options and report name are read from the view model at click time, so a changed
                // selection applies to the next print.
                var druckOptionen = _model.GetDruckOptionen();
                var reportName = _model.GetReportName();
                var report = new ReportManager(Global.Database).SelectByName(reportName, true);
                ReportHelper.ProcessReport(this, report, false, druckOptionen);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.WohnungDrucken);
        }

        private void DlgWohnungDrucken_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // Marks the key as handled so the F1 press is not processed further once help has
                // been opened.
                e.Handled = true;
                ShowHelp();
            }
        }


        private void ShowException(Exception ex, string header = "Fehler")
        {
            WpfElements.MessageBoxEx.ShowException(this, ex, header);
        }



        public class MyViewModel : BaseViewModel
        {
            /// <summary>
            /// Supplies the building id and the apartment id used by the two narrower print scopes.
            /// </summary>
            [NotNull] private readonly Lib.Model.Wohnung _wohnung;
            private WohnungdruckFormat _druckFormat;
            private WohnungdruckAuswahl _druckAuswahl;

            /// <summary>
            /// Defaults to the apartment list covering all apartments.
            /// </summary>
            public MyViewModel([NotNull] Lib.Model.Wohnung wohnung)
            {
                _wohnung = wohnung;

                //---------- default ----------
                DruckFormat = WohnungdruckFormat.Wohnungsliste;
                DruckAuswahl = WohnungdruckAuswahl.AlleWohnungen;
            }


            [NotNull]
            public DruckOptionen GetDruckOptionen()
            {
                var result = new DruckOptionen();

                // AlleWohnungen sets neither GebäudeId nor WohnungIdList, so the options carry no
                // filter from this dialog. AktuellesGebäude uses the building of the passed
                // apartment. AktuelleWohnung uses only that apartment.
                switch (DruckAuswahl)
                {
                    case WohnungdruckAuswahl.AktuellesGebäude:
                        // Example: for a passed apartment with GebäudeId 7 and Id 42, this scope
                        // sets GebäudeId to 7, while AktuelleWohnung sets a list holding only 42.
                        result.GebäudeId = _wohnung.GebäudeId;
                        break;

                    case WohnungdruckAuswahl.AktuelleWohnung:
                        result.WohnungIdList = new List<int> { _wohnung.Id };
                        break;
                }

                return result;
            }


            /// <summary>
            /// Every format other than Wohnungskartei maps to "Wohnungsliste". These strings are
            /// looked up by report name, so they must match the stored names.
            /// </summary>
            public string GetReportName()
            {
                return DruckFormat == WohnungdruckFormat.Wohnungskartei 
                    ? "Wohnungskartei" 
                    : "Wohnungsliste";
            }


            public WohnungdruckFormat DruckFormat
            {
                get => _druckFormat;
                set
                {
                    // Setting the current value again raises no PropertyChanged, so re-selecting
                    // the same option does not notify the bindings.
                    if (value == _druckFormat) return;
                    _druckFormat = value;
                    OnPropertyChanged(nameof(DruckFormat));
                }
            }


            public WohnungdruckAuswahl DruckAuswahl
            {
                get => _druckAuswahl;
                set
                {
                    // Same guard as DruckFormat: only a real change of scope updates the field and
                    // notifies.
                    if (value == _druckAuswahl) return;
                    _druckAuswahl = value;
                    OnPropertyChanged(nameof(DruckAuswahl));
                }
            }
        }
    }
}
