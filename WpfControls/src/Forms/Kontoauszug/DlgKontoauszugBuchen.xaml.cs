/*
 * A modal dialog that shows a list of bookings through a view model and asks the user to confirm
 * them. Buchen sets Ok to true and Abbrechen sets it to false, and the caller reads Ok after
 * ShowDialog returns to decide whether to go on.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Lib.DB;
using Lib.Enums;
using Lib.Model;
using Lib.ViewModels.dlgKontoauszugBuchen;
using Lib.Annotations;
using Mouse = System.Windows.Input.Mouse;

namespace WpfControls.Forms.Kontoauszug
{
    public partial class DlgKontoauszugBuchen : Window
    {
        /// <summary>
        /// Stays false unless Buchen was clicked, so closing through the title bar counts as
        /// cancel.
        /// </summary>
        public bool Ok { get; private set; }

        public DlgKontoauszugBuchen(Database database, [NotNull] List<Buchung> buchungen)
        {
            // The pointer is reset when the dialog opens, because callers such as
            // DlgKontoauszugPositionen set a wait cursor before calling into their model.
            Mouse.OverrideCursor = null;
            this.InitializeComponent();
            this.SourceInitialized += (sender, args) => this.HideMinimizeButton();

            var model = new KontoauszugbuchenViewModel(database, buchungen);
            this.DataContext = model;
        }

        private void BtnAbbrechen_OnClick(object sender, RoutedEventArgs e)
        {
            Ok = false;
            this.Close();
        }

        private void BtnBuchen_OnClick(object sender, RoutedEventArgs e)
        {
            Ok = true;
            // The wait cursor set here is not cleared in this dialog, so it stays after Close
            // until the caller resets it.
            Mouse.OverrideCursor = Cursors.Wait;
            this.Close();
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.ZahlungenKontoauszug);
        }

        private void DlgKontoauszugBuchen_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            // ReSharper disable once InvertIf
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                this.ShowHelp();
            }
        }
    }
}
