/*
 * Shows a modal dialog in which the user picks a billing type, and returns it as a nullable
 * ReportType. GetAbrechnungstypAuswahl creates the dialog with the given owner, blocks in
 * ShowDialog, then reads the private result field, which only the OK and cancel handlers write.
 * The nested view model holds the selection bound through DataContext and turns it into a
 * ReportType when OK is pressed. F1 opens the help page.
 */
using Lib.Annotations;
using Lib.Enums;
using Lib.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;
using WpfElements;

namespace WpfControls.Forms
{
    /// <summary>
    /// Interaction logic for DlgAbrechnungTypAuswahl.xaml
    /// </summary>
    public partial class DlgAbrechnungTypAuswahl
    {
        [NotNull]
        private readonly MyViewModel _model;

        /// <summary>
        /// Stays null unless Ok succeeds, so cancelling or closing by the title bar both give the
        /// caller null.
        /// </summary>
        private ReportType? _abrechnungstyp;
        public static ReportType? GetAbrechnungstypAuswahl(Window owner)
        {

            var dlg = new DlgAbrechnungTypAuswahl
            {
                Owner = owner
            };
            // ShowDialog blocks until the window has closed, so the field read next already holds
            // what the handlers stored.
            dlg.ShowDialog();

            return dlg._abrechnungstyp;
        }

        public DlgAbrechnungTypAuswahl()
        {
            try
            {
                // The wait cursor covers XAML loading and view model creation; the finally block
                // resets it even if InitializeComponent throws.
                Mouse.OverrideCursor = Cursors.Wait;
                InitializeComponent();
                _model = new MyViewModel();

                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }




        private void Abbrechen(object sender, RoutedEventArgs e)
        {
            _abrechnungstyp = null;
            Close();
        }

        private void Ok(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the mapping throws, the error is shown and the dialog stays open; Close is
                // reached only after a successful mapping.
                _abrechnungstyp = _model.GetReportType();

                Close();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }


        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.Vorgänge);
        }

        private void DlgAbrechnungTypAuswahl_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // Marking the key as handled stops later KeyDown handlers from also reacting to
                // F1.
                e.Handled = true;
                ShowHelp();
            }
        }

        public class MyViewModel : BaseViewModel
        {
            private AbrechnungstypAuswahl _abrechnungTyp;

            public MyViewModel()
            {
                // Einzelabrechnung is preselected, so pressing OK without a change returns
                // ReportType.Einzelabrechnung.
                AbrechnungTyp = AbrechnungstypAuswahl.Einzelabrechnung;
            }


            public AbrechnungstypAuswahl AbrechnungTyp
            {
                get => _abrechnungTyp;
                set
                {
                    // The equality guard avoids raising PropertyChanged when a binding writes back
                    // the value it already holds.
                    if (value == _abrechnungTyp) return;
                    _abrechnungTyp = value;
                    OnPropertyChanged();
                }
            }

            public ReportType GetReportType()
            {
               

                // The display names and report names differ: selecting Kontrollabrechnung returns
                // ReportType.Gesamtabrechnung, not a like-named value.
                switch (AbrechnungTyp)
                {
                    case AbrechnungstypAuswahl.Einzelabrechnung:
                        return ReportType.Einzelabrechnung;
                    case AbrechnungstypAuswahl.Kontrollabrechnung:
                        return ReportType.Gesamtabrechnung;
                    // Any value other than Einzelabrechnung or Kontrollabrechnung maps to Mieterabrechnung.
                    default:
                        return ReportType.Mieterabrechnung;
                }
            }
        }
    }
}
