/*
 * Shows a modal dialog that reads addresses through OutlookAutomation, lists them sorted, and
 * writes the ones the user selected into the application database. The window only wires buttons
 * and F1 to a nested view model. The view model loads the list in its constructor and, on OK,
 * turns the bound selection into a list of Adresse that it hands to AdressenManager.Update. Import
 * errors are shown in a message box and logged while the dialog stays open; a successful import
 * confirms and closes it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using Lib.Wrapper;
using WpfElements;

namespace WpfControls.Forms
{
    /// <summary>
    /// Interaktionslogik für DlgOutlookImport.xaml
    /// </summary>
    public partial class DlgOutlookImport : BaseWindow
    {
        [NotNull]
        private readonly MyViewModel _model;

        public static void ShowMe(Window owner)
        {
            var dlg = new DlgOutlookImport {Owner = owner};

            dlg.ShowDialog();
        }

        public DlgOutlookImport()
        {
            // The wait cursor covers loading, since the view model constructor reads all
            // addresses; the finally block restores the cursor even when that read throws.
            Mouse.OverrideCursor = Cursors.Wait;
            
            InitializeComponent();

            SourceInitialized += (sender, args) => this.HideMinimizeAndMaximizeButtons();

            try
            {
                _model = new MyViewModel();
                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Import returns false when nothing is selected, so the dialog then stays open
                // without any message.
                var imported = _model.Import();
                if (!imported) return;
                MessageBoxEx.Show(this, "Die gewählten Adressen wurden erfolgreich importiert!", "Outlook-Import", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Close();
            }
            catch (Exception ex)
            {
                // Any failure, from building the selection to the database update, lands here; the
                // dialog stays open so the user can retry or cancel.
                MessageBoxEx.Show(this, "Fehler beim Zugriff auf Outlook: \n\n" + ex.Message, "Outlook-Import", MessageBoxButton.OK, MessageBoxImage.Error);
                Logger.LogException(ex);
            }
        }

        private void BtnHilfe_OnClick(object sender, RoutedEventArgs e)
        {
            ShowHelp();
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.ImportOutlook);
        }

        private void Dlg_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            // Only F1 is handled; marking it handled stops further routed handlers from processing
            // the key after help is shown.
            if (e.Key != Key.F1) return;

            e.Handled = true;
            ShowHelp();
        }

        public class MyViewModel : BaseViewModel
        {
            private ObservableCollection<Adresse> _adressen;
            private Adresse _adresse;
            /// <summary>
            /// Holds the selected rows as set through binding, untyped; entries that are not an
            /// Adresse are ignored when importing.
            /// </summary>
            private object[] _adressenSelected;

            public MyViewModel()
            {
                FillAdressen();
            }

            public bool Import()
            {
                var list = GetSelektierteAdressen();
                if (list.Count <= 0) return false;
                var manager = new AdressenManager(Global.Database);
                manager.Update(list);
                return true;
            }


            /// <summary>
            /// Derived from Adresse, which is why the Adresse setter also raises a change
            /// notification for ImportEnabled.
            /// </summary>
            public bool ImportEnabled => Adresse != null;

            public ObservableCollection<Adresse> Adressen
            {
                get { return _adressen; }
                set
                {
                    if (Equals(value, _adressen)) return; 
                    _adressen = value; 
                    OnPropertyChanged("Adressen");
                } 
            }

            public Adresse Adresse
            {
                get { return _adresse; }
                set
                {
                    if (Equals(value, _adresse)) return;
                    _adresse = value; 
                    OnPropertyChanged("Adresse");
                    OnPropertyChanged("ImportEnabled");
                } 
            }

            public object[] AdressenSelected
            {
                get { return _adressenSelected; }
                set
                {
                    if (Equals(value, _adressenSelected)) return;
                    _adressenSelected = value;
                    OnPropertyChanged("AdressenSelected");
                }
            }

            private void FillAdressen()
            {
                var outlookAutomation = new OutlookAutomation();
                var list = outlookAutomation.GetAdressen();
                // Sorts with the default comparer of Adresse before wrapping the list for binding.
                list.Sort();
                Adressen = new ObservableCollection<Adresse>(list);
            }

            [NotNull]
            private List<Adresse> GetSelektierteAdressen()
            {
                var result = new List<Adresse>();
                // A null or empty selection yields an empty list, which makes Import return false;
                // for a selection of address A, a non-Adresse item and address B, the result is A
                // and B.
                if (AdressenSelected == null || AdressenSelected.Length == 0) return result;

                foreach (var selkektierte in AdressenSelected)
                {
                    var address = selkektierte as Adresse;
                    if (address != null)
                    {
                        result.Add(address);
                    }
                }
                return result;
            }
        }
    }
}
