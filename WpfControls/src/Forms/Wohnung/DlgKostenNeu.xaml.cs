/*
 * Dialog for entering a new cost amount for a flat together with its valid-from date, returning a
 * Wohnungskosten or null. GetKosten shows the window modally and returns _result. Only BtnOk sets
 * _result, after the nested MyViewModel has checked the date against the existing entries;
 * cancelling or closing the window leaves it null. MyViewModel holds Datum, which starts at today,
 * and Betrag, and raises change notifications for the bindings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using Lib.Annotations;
using Lib.Enums;
using Lib.Model;
using Lib.ViewModels;
using Lib.ViewModels.frmFlat;
using WpfElements;

namespace WpfControls.Forms.Wohnung
{
    public partial class DlgKostenNeu : Window
    {
        [NotNull]
        private readonly MyViewModel _model;
        /// <summary>
        /// Stays null unless OK succeeds; GetKosten returns it as-is.
        /// </summary>
        private Wohnungskosten _result;

        public static Wohnungskosten GetKosten(Window owner, int wohnungId, [NotNull] List<KostenViewModel> listVorhanden)
        {
            DlgKostenNeu dlg = new DlgKostenNeu(wohnungId, listVorhanden) {Owner = owner};
            dlg.ShowDialog();

            return dlg._result;
        }

        public DlgKostenNeu(int wohnungId, [NotNull] List<KostenViewModel> listVorhanden)
        {
            InitializeComponent();

            _model = new MyViewModel(wohnungId, listVorhanden);
            DataContext = _model;

            XamNumericEditor.Focus();
        }

        private void BtnAbbrechen_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // If GetKosten throws because the date is already taken, _result is not set and
                // the dialog stays open with the message shown.
                _result = _model.GetKosten();
                Close();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void XamEditor_OnGotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Selecting the whole content on focus lets typing replace the old value instead
                // of adding to it.
                if (sender is XamMaskedEditor editor)
                {
                    editor.SelectAll();
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.WohnungKosten);
        }

        private void DlgKostenNeu_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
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

        /// <summary>
        /// Dialog-local view model: _listVorhanden holds the entries already present and is used
        /// only for the duplicate-date check.
        /// </summary>
        public class MyViewModel : BaseViewModel
        {
            [NotNull] private readonly List<KostenViewModel> _listVorhanden;
            private readonly int _wohnungId;

            public MyViewModel(int wohnungId, [NotNull] List<KostenViewModel> listVorhanden)
            {
                _listVorhanden = listVorhanden;
                _wohnungId = wohnungId;
                Datum = DateTime.Today;
            }

            public Wohnungskosten GetKosten()
            {
                // Null entries are skipped. An existing entry whose GültigAb equals Datum blocks
                // the new one; because the full DateTime values are compared, a differing time of
                // day would count as a different date.
                if (_listVorhanden.Exists(x =>x != null && x.Original.GültigAb == Datum))
                {
                    throw new ApplicationException("Ein Wert mit diesem Gültigkeitsdatum ist bereits vorhanden. Bitte wählen Sie ein anderes Gültigkeitsdatum, oder überschreiben Sie den Betrag im vorhandenen Eintrag!");
                }
                return new Wohnungskosten {WohnungId = _wohnungId, Betrag = Betrag, GültigAb = Datum};
            }

            private DateTime _datum;
            public DateTime Datum
            {
                get => _datum;
                set
                {
                    // Equal values return early, so no PropertyChanged is raised and bindings are
                    // not refreshed needlessly.
                    if (value.Equals(_datum)) return;
                    _datum = value;
                    OnPropertyChanged();
                }
            }
            
            private double _betrag;
            public double Betrag
            {
                get => _betrag;
                set
                {
                    if (value.Equals(_betrag)) return;
                    _betrag = value;
                    OnPropertyChanged();
                }
            }

        }
    }
}
