/*
 * Code-behind for a modal address picker driven by AdressauswahlViewModel. ShowMe builds the
 * model, optionally with a list of addresses passed as ausgenommen, and shows the dialog owned by
 * the given window; ShowMe returns nothing, and the model is reachable from outside only through
 * the Model property. Errors raised by the model through its ExceptionPassiert event, by the OK
 * selection and by disposal are all shown in message boxes owned by this window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Lib.Annotations;
using Lib.Enums;
using Lib.Events;
using Lib.Model;
using Lib.ViewModels;
using WpfElements;

namespace WpfControls.Forms
{
    /// <summary>
    /// Interaktionslogik für DlgAdressAuswahl.xaml
    /// </summary>
    public partial class DlgAdressAuswahl
    {
        [NotNull]
        private readonly AdressauswahlViewModel _model;

        /// <summary>
        /// The ausgenommen list is passed as given to the view model.
        /// </summary>
        public static void ShowMe(Window owner, List<Adresse> ausgenommen)
        {
            var model = new AdressauswahlViewModel(ausgenommen);
            var d = new DlgAdressAuswahl(model) {Owner = owner};
            d.ShowDialog();
        }

        /// <summary>
        /// Behaves like the other overload with an empty ausgenommen list.
        /// </summary>
        public static void ShowMe(Window parent)
        {
            var model = new AdressauswahlViewModel(new List<Adresse>());
            var d = new DlgAdressAuswahl(model) {Owner = parent};
            d.ShowDialog();
        }

        public DlgAdressAuswahl([NotNull] AdressauswahlViewModel model)
        {
            try
            {
                InitializeComponent();
                // Deferred to SourceInitialized, the first point at which the window's native
                // handle exists.
                SourceInitialized += (sender, args) => this.HideMinimizeAndMaximizeButtons();

                _model = model;
                // Lets errors raised inside the model surface as message boxes owned by this
                // window.
                _model.ExceptionPassiert += _model_ExceptionPassiert;
                DataContext = _model;
            }
            finally
            {
                // Clears a wait cursor that may have been set before construction; this
                // constructor never sets one itself.
                Mouse.OverrideCursor = null;
            }
        }

        private void _model_ExceptionPassiert(object sender, ExceptionEventArgs e)
        {
            ShowException(e.Exception);
        }

        public AdressauswahlViewModel Model
        {
            get { return _model; }
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            // Closes only if AdresseAuswählen did not throw, so a failed selection leaves the
            // dialog open.
            if (Auswählen())
            {
                Close();
            }
        }

        private void BtnAbbrechen_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Disposes the model when the window closes; an exception from Dispose is shown rather
        /// than rethrown.
        /// </summary>
        private void DlgAdressAuswahl_OnClosed(object sender, EventArgs e)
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

        /// <summary>
        /// Returns false when AdresseAuswählen throws, after showing the error.
        /// </summary>
        private bool Auswählen()
        {
            var ok = true;
            try
            {
                _model.AdresseAuswählen();
            }
            catch (Exception e)
            {
                ShowException(e);
                ok = false;
            }

            return ok;
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.AdressenSuchen);
        }

        private void DlgAdressAuswahl_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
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
