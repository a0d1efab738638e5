/*
 * Shows a modal dialog that lists the addresses the caller passes in, sorted by last name then
 * first name, and returns the address picked, or null. GetAdresse builds the dialog, runs
 * ShowDialog and returns the private _adresse field. The OK button and a double click copy the
 * view model's selected Adresse into that field before closing. Cancel and the title bar close
 * leave it null. The nested view model holds the search term, the sorted collection and the
 * selection. Changing the selection also announces ButtonSelectEnabled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Lib.Annotations;
using Lib.ViewModels;
using Lib.Model;
using WpfElements;

namespace WpfControls.Forms
{
    /// <summary>
    /// Interaction logic for DlgAdressenSuchen.xaml
    /// </summary>
    public partial class DlgAdressenSuchen
    {
        [NotNull] private readonly MyViewModel _model;
        /// <summary>
        /// Result returned by GetAdresse; written only by the OK and double-click handlers.
        /// </summary>
        private Adresse _adresse;
        public static Adresse GetAdresse(Window owner, string suchstring, [NotNull] List<Adresse> adressen)
        {
            var dlg = new DlgAdressenSuchen(suchstring, adressen)
            {
                Owner = owner
            };
            dlg.ShowDialog();

            return dlg._adresse;
        }


        public DlgAdressenSuchen(string suchstring,[NotNull] List<Adresse> adressen)
        {
            try
            {
                // The wait cursor covers loading and sorting; the finally block resets it even if
                // construction throws.
                Mouse.OverrideCursor = Cursors.Wait;
                InitializeComponent();
                // Hiding the caption buttons waits until the native window handle exists.
                SourceInitialized += (sender, args) =>
                {
                    this.HideMinimizeAndMaximizeButtons();
                };
                _model = new MyViewModel(suchstring, adressen);

                DataContext = _model;
                
                

            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }





        private void DataGrid_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A double click with no row selected is ignored and the dialog stays open.
                if (_model.Adresse != null)
                {
                    _adresse = _model.Adresse;
                    Close();
                }
            }
            catch (Exception ex)
            {
              ShowException(ex);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
            
                // Copies without a null check, so OK with no selection returns null, the same as
                // cancel.
                _adresse = _model.Adresse;

                Close();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void ShowHelp()
        {
            Hilfe.Show(Lib.Enums.HilfeId.AdressenSuchen);
        }

        private void DlgAdressenSuchen_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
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





        public class MyViewModel : BaseViewModel
        {
            private ObservableCollection<Adresse> _adressen;
            private Adresse _adresse;
            private string _suchbegriff;

            public MyViewModel(string suchstring, [NotNull] List<Adresse> adressen)
            {
                // The search term is only stored for binding; FillAdressen does not filter the
                // list by it.
                Suchbegriff = suchstring;
                FillAdressen(adressen);
            }



            public string Suchbegriff
            {
                get => _suchbegriff;
                set
                {
                    if (value == _suchbegriff) return;
                    _suchbegriff = value;
                    OnPropertyChanged();
                }
            }

            public ObservableCollection<Adresse> Adressen
            {
                get => _adressen;
                set
                {
                    if (Equals(value, _adressen)) return;
                    _adressen = value;
                    OnPropertyChanged();
                }
            }

            public Adresse Adresse
            {
                get => _adresse;
                set
                {
                    if (Equals(value, _adresse)) return;
                    _adresse = value;
                    OnPropertyChanged();
                    // ButtonSelectEnabled is computed from Adresse, so its change has to be
                    // announced each time Adresse changes.
                    OnPropertyChanged(nameof(ButtonSelectEnabled));
                }
            }

            public bool ButtonSelectEnabled => Adresse != null;


            private void FillAdressen([NotNull] List<Adresse> adressen)
            {
                // The null-conditional keys let null entries sort first instead of throwing.
                // Example: Müller/Anna, Meier/Karl, Müller/Bernd becomes Meier/Karl, Müller/Anna,
                // Müller/Bernd. Null entries stay in the list.
                var sortiert = adressen.OrderBy(x => x?.Nachname).ThenBy(x => x?.Vorname).ToList();
                // Replacing the whole collection goes through the setter, so the grid is told
                // about the new list.
                Adressen = new ObservableCollection<Adresse>(sortiert);
            }

           
        }
    }
}
