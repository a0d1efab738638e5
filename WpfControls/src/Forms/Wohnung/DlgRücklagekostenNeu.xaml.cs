/*
 * Captures one new reserve cost entry for a flat: an amount, a start date and an optional building
 * account. The static GetKosten opens the dialog with the flat's id and the list of building
 * accounts, then reads back the Wohnungskosten that OK built from the nested view model. The view
 * model exposes bindable properties that raise change notifications and preselects today's date
 * and the first account. It turns its current values into a new object only when OK is pressed.
 * Cancel, closing the window, or an exception on OK leave the result null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Lib.Annotations;
using Lib.Enums;
using Lib.Model;
using Lib.ViewModels;

namespace WpfControls.Forms.Wohnung
{
    public partial class DlgRücklagekostenNeu
    {
        [NotNull] private readonly MyViewModel _model;
        /// <summary>
        /// Only a successful OK assigns this; every other way of closing leaves it null.
        /// </summary>
        private Lib.Model.Wohnungskosten _result;

        public static Wohnungskosten GetKosten(Window owner, int wohnungId, [NotNull] List<GebäudekontoViewModel> gebäudekonten)
        {
            var dlg = new DlgRücklagekostenNeu(wohnungId, gebäudekonten) { Owner = owner };
            dlg.ShowDialog();
            // Null tells the caller that nothing should be stored.
            return dlg._result;
        }

        public DlgRücklagekostenNeu(int wohnungId, [NotNull] List<GebäudekontoViewModel> gebäudekonten)
        {
            InitializeComponent();

            SourceInitialized += delegate { this.HideMinimizeAndMaximizeButtons(); };

            _model = new MyViewModel(wohnungId, gebäudekonten);
            DataContext = _model;
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Close is skipped if building the object throws, so the user keeps the entered
                // values.
                _result = _model.GetKosten();
                Close();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnAbbrechen_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }


        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.WohnungKosten);
        }

        private void DlgRücklagekostenNeu_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }
        }

        private void ShowException(Exception ex, string header = "Fehler")
        {
            WpfElements.MessageBoxEx.ShowException(this, ex, header);
        }




        /// <summary>
        /// Bound as DataContext; GetKosten reads Datum, Betrag and Gebäudekonto at the moment OK is
        /// clicked.
        /// </summary>
        public class MyViewModel : BaseViewModel
        {
            private readonly int _wohnungId;
            private DateTime _datum;
            private double _betrag;
            private ObservableCollection<GebäudekontoViewModel> _gebäudekonten;
            private GebäudekontoViewModel _gebäudekonto;


            public MyViewModel(int wohnungId, [NotNull] List<GebäudekontoViewModel> gebäudekonten)
            {
                _wohnungId = wohnungId;
                Datum = DateTime.Today;

                // Copies the caller's entries into a new observable collection, so later additions
                // to the caller's list do not show up in the dialog.
                Gebäudekonten = new ObservableCollection<GebäudekontoViewModel>(gebäudekonten);
                // With an empty list no account is preselected, and GetKosten then writes a null
                // GebäudekontoId.
                if (Gebäudekonten.Count > 0)
                {
                    Gebäudekonto = Gebäudekonten[0];
                }
            }


            public Wohnungskosten GetKosten()
            {
                // Creates a fresh object on each call; Betrag is passed through unchecked, so 0 or
                // a negative amount ends up in the result as is.
                return new Wohnungskosten
                {
                    WohnungId = _wohnungId,
                    Betrag = Betrag,
                    GültigAb = Datum,
                    GebäudekontoId = Gebäudekonto?.Id
                };
            }


            public DateTime Datum
            {
                get => _datum;
                set
                {
                    // Returning early on an equal value avoids a change notification and a
                    // needless binding refresh; the other setters follow the same pattern.
                    if (value.Equals(_datum)) return;
                    _datum = value;
                    OnPropertyChanged(nameof(Datum));
                }
            }

            public double Betrag
            {
                get => _betrag;
                set
                {
                    if (value.Equals(_betrag)) return;
                    _betrag = value;
                    OnPropertyChanged(nameof(Betrag));
                }
            }

            public ObservableCollection<GebäudekontoViewModel> Gebäudekonten
            {
                get => _gebäudekonten;
                set
                {
                    // Uses object.Equals, so assigning the same collection instance raises no
                    // notification.
                    if (Equals(value, _gebäudekonten)) return;
                    _gebäudekonten = value;
                    OnPropertyChanged(nameof(Gebäudekonten));
                }
            }

            public GebäudekontoViewModel Gebäudekonto
            {
                get => _gebäudekonto;
                set
                {
                    if (Equals(value, _gebäudekonto)) return;
                    _gebäudekonto = value;
                    OnPropertyChanged(nameof(Gebäudekonto));
                }
            }
        }
    }
}
