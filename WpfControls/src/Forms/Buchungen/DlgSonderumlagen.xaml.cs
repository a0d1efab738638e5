/*
 * Modal dialog over a SonderumlagenViewModel for one building. Its buttons compute amounts, post
 * the list and print it, each under a wait cursor that a finally block clears, with any exception
 * shown in a message box. StartDialog sets the wait cursor before the view model is built, and the
 * constructor clears it at its end, so the cursor covers that loading. The model is disposed when
 * the window closes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.ViewModels.frmBuchungen;
using Lib.ViewModels.FrmSonderumlagen;
using WpfControls.Helpers;
using WpfElements;

namespace WpfControls.Forms.Buchungen
{
    /// <summary>
    /// Interaction logic for DlgSonderumlagen.xaml
    /// </summary>
    public partial class DlgSonderumlagen
    {
        [NotNull]
        private readonly SonderumlagenViewModel _model;

        public static void StartDialog(Window owner, int gebäudeId)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            var d = new DlgSonderumlagen(gebäudeId)
            {
                Owner = owner
            };
            d.ShowDialog();
        }
        public DlgSonderumlagen(int gebäudeId)
        {
            InitializeComponent();
            SourceInitialized += (sender, args) => WindowExtensions.HideMinimizeAndMaximizeButtons(this);
            _model = new SonderumlagenViewModel(gebäudeId);
            DataContext = _model;
            Mouse.OverrideCursor = null;
        }

        private void BtnBeträgeBerechnen(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                _model.BeträgeBerechnen();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Beträge berechnen");
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
        private void BtnListeBuchen(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                _model.ListeBuchen();
                // The count is read from the model after ListeBuchen returns; it is not shown when
                // posting throws.
                MessageBoxEx.Show(this, $"{_model.AnzahlGebucht} Buchungen durchgeführt.");
            }
            catch (Exception ex)
            {
                ShowException(ex, "Buchen");
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
        private void BtnListeDrucken(object sender, RoutedEventArgs e)
        {
            try
            {
                // These checks turn missing data into exceptions with the property name as
                // message, shown through ShowException under the caption Drucken.
                if (_model.Sonderumlagen == null) throw new NullReferenceException(" _model.Sonderumlagen");
                if(_model.Gebäude==null) throw new NullReferenceException("_model.Gebäude");

                Mouse.OverrideCursor = Cursors.Wait;
				// A null Buchungsziel passes a null description to the report; the building is
				// passed as its Original object.
				ReportHelper.PrintSonderumlagen(this,_model.Sonderumlagen.ToList(),_model.Buchungsziel?.Bezeichnung,_model.Gebäude.Original);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Drucken");
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }


        /// <summary>
        /// Selecting all on focus lets a typed number replace the old one; senders that are not
        /// XamNumericEditor are ignored.
        /// </summary>
        private void NumEditor_OnFocus(object sender, RoutedEventArgs e)
        {
            var editor = sender as XamNumericEditor;
            editor?.SelectAll();
        }
        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.BuchenSonderumlagen);
        }
        private void DlgSonderumlagen_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }
        }
        private void ShowException(Exception ex, string caption = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, caption);
        }

        private void BtnVerwendungszweckeVerwalten_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                // The window holding this dialog becomes the owner of the Buchungsziele dialog;
                // errors from it are shown with the default caption Fehler.
                DlgBuchungsziele.ShowMe(GetWindow(this));
         }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void DlgSonderumlagen_OnClosed(object sender, EventArgs e)
        {
            // Disposing here ties the model's lifetime to the window, which has owned it since the
            // constructor.
            _model.Dispose();
        }
    }
}
