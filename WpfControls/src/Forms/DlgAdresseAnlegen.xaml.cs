/*
 * Hosts the CtrlAdresse control so the user can enter an address for a given wohnungId. The
 * constructor builds the window under a wait cursor. Outside the designer it then hides the
 * control's move option, calls LoadData with null, passes the wohnungId to FillWohnungAdresse and
 * closes the window when the control raises CloseClick. Escape closes the dialog, F1 opens help,
 * and unloading disposes the control.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Enums;
using Lib.Annotations;
using WpfElements;

namespace WpfControls.Forms
{
    /// <summary>
    /// Interaction logic for DlgAdresseAnlegen
    /// </summary>
    public partial class DlgAdresseAnlegen
    {
        public DlgAdresseAnlegen(int wohnungId)
        {
            // The wait cursor covers the whole setup, and the finally block resets it even if
            // InitializeComponent or a data call throws.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                InitializeComponent();

                SourceInitialized += (sender, args) => { this.HideMinimizeAndMaximizeButtons(); };

                // Skipped in the designer so that the data calls don't run at design time.
                if (!DesignerProperties.GetIsInDesignMode(this))
                {
                    CtrlAdresse.SetMoveVisible(false);
                    // LoadData is called with null before FillWohnungAdresse receives the
                    // wohnungId.
                    CtrlAdresse.LoadData(null);
                    CtrlAdresse.FillWohnungAdresse(wohnungId);
                    CtrlAdresse.CloseClick += CloseForderung;
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        #region clicks

        void CloseForderung(object sender, EventArgs e)
        {
            Close();
        }

        private void Window_KeyUp(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key == Key.Escape) Close();
        }

        #endregion clicks

        #region help

        void ShowHelp()
        {
            Hilfe.Show(HilfeId.AdresseAdresse);
        }

        #endregion help

        private void DlgAdresseAnlegen_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key != Key.F1) return;

            e.Handled = true;
            ShowHelp();
        }

        private void DlgAdresseAnlegen_OnUnloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Errors while disposing are shown to the user instead of escaping the Unloaded
                // handler.
                CtrlAdresse?.Dispose();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }
    }
}
