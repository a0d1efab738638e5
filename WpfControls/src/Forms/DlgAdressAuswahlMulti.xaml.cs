/*
 * Shows a modal dialog for taking over several addresses, excluding those the caller passes in.
 * ShowMe builds an AdressauswahlMultiViewModel from the exclusion list and hands it to the
 * constructor. The constructor binds it as DataContext and subscribes to its ExceptionPassiert
 * event, so view model errors appear as message boxes. Each row button's Tag carries an
 * AdresseOverview, whose Original address goes to the view model. When the window closes, the view
 * model is disposed. ShowMe returns nothing and reads nothing back from the model.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Lib.Events;
using Lib.Model;
using Lib.ViewModels;
using Lib.ViewModels.DataOverview;
using WpfElements;

namespace WpfControls.Forms
{
    /// <summary>
    /// Interaction logic for DlgAdressAuswahlMulti.xaml
    /// </summary>
    public partial class DlgAdressAuswahlMulti
    {
        private readonly AdressauswahlMultiViewModel _model;

        public static void ShowMe(Window owner, List<Adresse> ausgenommen)
        {
            var model = new AdressauswahlMultiViewModel(ausgenommen);

            var dlg = new DlgAdressAuswahlMulti(model)
            {
                Owner = owner
            };
            dlg.ShowDialog();

           
        }

        public DlgAdressAuswahlMulti(AdressauswahlMultiViewModel model)
        {
            try
            {
                InitializeComponent();
                // Hiding the caption buttons is deferred to SourceInitialized, when the native
                // window handle exists.
                SourceInitialized += (sender, args) =>
                {
                    this.HideMinimizeAndMaximizeButtons();
                };
                _model = model;
                _model.ExceptionPassiert += _model_ExceptionPassiert;

                DataContext = _model;
            }
            finally
            {
                // Clears any override cursor, even when initialization throws; this constructor
                // does not set one itself.
                Mouse.OverrideCursor = null;
            }
        }

       

        private void _model_ExceptionPassiert(object sender, ExceptionEventArgs e)
        {
            // Errors reported by the view model are shown against this dialog as owner.
            ShowException(e.Exception);
        }





        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void DlgAdressAuswahl_OnClosed(object sender, EventArgs e)
        {
            try
            {
                // Runs in Closed, after closing can no longer be cancelled; a failing Dispose is
                // only reported.
                _model.Dispose();

                
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }

        }

        private void ShowHelp()
        {
            Hilfe.Show(Lib.Enums.HilfeId.Vorgänge);
        }

        private void DlgAdressAuswahl_OnKeyDown(object sender, KeyEventArgs e)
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

        private void BtnAdresseÜbernehmen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // OriginalSource is the button that was clicked; if it is not a Button or its Tag
                // is not an AdresseOverview, the click does nothing.
                var b = e.OriginalSource as Button;
                if (b != null)
                {
                    var a = b.Tag as AdresseOverview;
                    if (a != null)
                    {
                        _model.AdresseÜbernehmen(a.Original);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }


    }
}
