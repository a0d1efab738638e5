/*
 * Shows a modal address-selection dialog for form letters and hands the chosen addresses back to
 * the caller. The static entry point opens the dialog and then reads the private list that the OK
 * and Cancel handlers leave behind. The view model holds the selection state and handles
 * select-all, deselect-all and the final query. OK only closes the dialog when at least one
 * address is selected, so the caller gets either a non-empty list or null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.Model;
using Lib.ViewModels.Serienbriefe;

namespace WpfControls.Forms.Serienbriefe
{
    public partial class DlgAdressenAuswahl
    {
        [NotNull] private readonly DlgAdressenAuswahlViewModel _model;

        /// <summary>
        /// Filled by OK and cleared by Cancel; it stays null if the window is closed any other way,
        /// e.g. from the title bar.
        /// </summary>
        private List<Adresse> _adressen;


        /// <summary>
        /// Blocks until the dialog closes; both null and an empty list are returned as null, so
        /// callers only need a null check.
        /// </summary>
        public static List<Adresse> GetSelektierteAdressen(Window owner)
        {
            var dlg = new DlgAdressenAuswahl { Owner = owner };
            dlg.ShowDialog();
            return
                dlg._adressen != null && dlg._adressen.Count != 0
                ? dlg._adressen
                : null;
        }

        public DlgAdressenAuswahl()
        {
            InitializeComponent();

            SourceInitialized += delegate { this.HideMinimizeAndMaximizeButtons(); };

            _model = new DlgAdressenAuswahlViewModel();
            // Clears any wait cursor the caller may have set, so the dialog gets a normal pointer.
            Mouse.OverrideCursor = null;
            DataContext = _model;
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            var closeForm = true;
            try
            {
                _adressen = _model.GetSelectedAdressen();
                // The empty list stays in _adressen, so if the user then closes the window,
                // GetSelektierteAdressen still returns null.
                if (_adressen.Count == 0)
                {
                    //---------- warnen und nicht schließen ----------
                    WpfElements.MessageBoxEx.Show(this, "Bitte wählen Sie mindestens eine Adresse aus!", "Keine Adresse gewählt", MessageBoxButton.OK, MessageBoxImage.Warning);
                    closeForm = false;
                }
            }
            catch (Exception ex)
            {
                // An exception keeps the dialog open so the user can retry or cancel.
                ShowException(ex);
                closeForm = false;
            }

            //---------- Form schließen? ----------
            if (closeForm)
            {
                Close();
            }
        }

        private void AlleAuswählen(object sender, RoutedEventArgs e)
        {
            _model.SelectAll();
        }

        private void AlleAbwählen(object sender, RoutedEventArgs e)
        {
            _model.SelectAufheben();
        }

        private void BtnAbbrechen_OnClick(object sender, RoutedEventArgs e)
        {
            _adressen = null;
            Close();
        }


        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.SerienbriefeDrucken);
        }

        private void DlgAdressenAuswahl_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // Marking F1 as handled stops the key from being processed further once help has
                // opened.
                e.Handled = true;
                ShowHelp();
            }
        }


        private void ShowException(Exception ex, string header = "Fehler")
        {
            WpfElements.MessageBoxEx.ShowException(this, ex, header);
        }
    }
}
