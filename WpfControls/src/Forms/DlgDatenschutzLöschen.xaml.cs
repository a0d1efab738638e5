/*
 * A window for erasing personal data. The view model supplies a tree of addresses that is bound to
 * the TreeView. Printing loads the report named "Kontrolliste" through ReportManager with the
 * model's database and prints every address in that collection. Deleting first asks the model how
 * many contracts and addresses are marked. It refuses when both counts are zero and asks for
 * confirmation showing the counts. Only then does it call LöscheDaten.
 */
using System;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using WpfElements;
using Window = System.Windows.Window;

namespace WpfControls.Forms
{
    /// <summary>
    /// Interaction logic for DlgDatenschutzLöschen.xaml
    /// </summary>
    public partial class DlgDatenschutzLöschen : Window
    {
        /// <summary>
        /// Owns the address collection and the database used for the report lookup and the
        /// deletion.
        /// </summary>
        [NotNull] private readonly Lib.ViewModels.dlgDatenschutzLöschen.DatenschutzlöschenViewModel _model;

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }

        public static void ShowMe(System.Windows.Window owner)
        {
            var wnd = new DlgDatenschutzLöschen { Owner = owner };
            wnd.ShowDialog();
        }

        public DlgDatenschutzLöschen()
        {
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                InitializeComponent();
                SourceInitialized += (sender, args) => this.HideMinimizeAndMaximizeButtons();

                _model = new Lib.ViewModels.dlgDatenschutzLöschen.DatenschutzlöschenViewModel();
                DataContext = _model;
                // The tree takes its items straight from Adressen, besides the general DataContext
                // binding.
                TreeView.ItemsSource = _model.Adressen;
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        private void BtnAbbrechen_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        private void BtnDrucken_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                var report = new Lib.Manager.ReportManager(_model.Database).SelectByName("Kontrolliste", true);
                var rhlp = new WpfControls.Helpers.ReportHelper();
                // The whole Adressen collection is printed, not only the marked entries.
                rhlp.ProcessKontrolliste(this, report, false, _model.Adressen.ToList());
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnLöschen_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Item1 is the number of contracts and Item2 the number of addresses, as the
                // confirmation text shows.
                var tpl = _model.GetVerträgeAdressenZuLöschen();
                if (tpl.Item1 == 0 && tpl.Item2 == 0)
                {
                    MessageBoxEx.Show(this, "Wählen Sie bitte erst die Einträge zum Löschen!");
                    return;
                }

                // For example, counts of 2 and 5 read "Wollen Sie wirklich 2 Verträge und 5
                // Adressen löschen?".
                var txt = String.Format("Wollen Sie wirklich {0} Verträge und {1} Adressen löschen?", tpl.Item1, tpl.Item2);
                var rslt = MessageBoxEx.Show(this, txt, "Daten löschen", System.Windows.MessageBoxButton.YesNo);
                // Any answer other than Yes leaves the data untouched.
                if (rslt == System.Windows.MessageBoxResult.Yes)
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    _model.LöscheDaten();
                    System.Windows.Input.Mouse.OverrideCursor = null;
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void ShowHelp()
        {
            // F1 opens the help topic for the right to be forgotten.
            Hilfe.Show(Lib.Enums.HilfeId.RechtAufVergessen);
        }

        private void DlgDatenschutzLöschen_OnKeyDown(object sender, [NotNull] System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }
        }
    }
}
