/*
 * Modal dialog listing the reserve balances of one Wohnung, filtered by period, where entries can
 * be edited in the grid, deleted and saved. The view model loads all balances of the Wohnung once
 * into a master list and fills in each one's Gebäudekonto name. The bound Bestände collection is
 * rebuilt from that master list whenever the period type or date range changes. Deleted rows move
 * from the master list to a separate list; saving sends those plus every changed master entry in
 * one Update call. Errors while refiltering from property setters go to an exception event that
 * the dialog shows, and closing asks to save unless OK has already saved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter.Events;
using Lib;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using WpfElements;
using WpfControls.Elements;
using MessageBoxResult = System.Windows.MessageBoxResult;
using Key = System.Windows.Input.Key;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MessageBoxImage = System.Windows.MessageBoxImage;

namespace WpfControls.Forms
{
    public partial class DlgRücklagenbestände : Window
    {
        [NotNull]
        private readonly MyViewModel _model;
        /// <summary>
        /// Set only after OK saved without error, so the closing handler skips the unsaved-changes
        /// question for that close.
        /// </summary>
        private bool _saved;

        public static void ShowMe(Window owner, int wohnungId)
        {
            var dlg = new DlgRücklagenbestände(wohnungId) {Owner = owner};
            dlg.ShowDialog();
        }

        public DlgRücklagenbestände(int wohnungId)
        {
            try
            {
                // The wait cursor is reset in finally; a missing Wohnung or Gebäude makes the view
                // model constructor throw, so ShowMe never shows the dialog.
                Mouse.OverrideCursor = Cursors.Wait;
                InitializeComponent();
                SourceInitialized += (sender, args) => WindowExtensions.HideMinimizeAndMaximizeButtons(this);
                _model = new MyViewModel(wohnungId);
                // Failures the view model reports through its exception event are shown in the
                // error box.
                _model.ExceptionPassiert += _model_ExceptionPassiert;
                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void _model_ExceptionPassiert(object sender, [NotNull] ExceptionEventArgs e)
        {
            ShowException(e.Exception);
        }

        private void BtnDelete_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.DeleteRecord();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // SaveData either returns true or throws, so on failure _saved stays false and the
                // dialog stays open.
                _model.SaveData();
                _saved = true;
                Close();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
        }

        private void ShowException(Exception ex, string caption = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, caption);
        }

        private void DlgRücklagenbestände_OnClosing(object sender, [NotNull] CancelEventArgs e)
        {
            try
            {
                // Focus moves to the Cancel button first, so the grid loses focus before the
                // change check runs.
                BtnCancel.Focus();
                if (!_saved && _model.DataChanged())
                {
                    var meldung = "Daten in diesem Formular wurden geändert. Möchten Sie die Daten speichern?";
                    var result = MessageBoxEx.Show(this, meldung, "Daten speichern", MessageBoxButton.YesNoCancel,
                        MessageBoxImage.Question, MessageBoxResult.None, null, null);
                    // Yes saves and closes, and a failing save cancels closing through the catch
                    // block; No closes without saving; Cancel keeps the dialog open.
                    if (result == MessageBoxResult.Yes)
                    {
                        _model.SaveData();
                    }
                    else if (result == MessageBoxResult.Cancel)
                    {
                        e.Cancel = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
                e.Cancel = true;
            }
        }

        public class MyViewModel : BaseViewModel
        {
            [NotNull]
            private readonly Periode _wirtschaftsjahrPeriode;
            /// <summary>
            /// Master list of all balances of the Wohnung; the grid always shows a filtered, sorted
            /// copy of it.
            /// </summary>
            [NotNull]
            private readonly List<RücklagenBestand> _beständeAll;
            [NotNull]
            private readonly List<RücklagenBestand> _beständeDeleted;

            private bool _filterZeitraumEnabled;
            private PeriodeTypen _periodeType;
            private DateTime _zeitraumVon;
            private DateTime _zeitraumBis;
            [NotNull]
            private ObservableCollection<RücklagenBestand> _bestände;
            private RücklagenBestand _bestand;
            /// <summary>
            /// Used by DeleteRecord when Bestand is null.
            /// </summary>
            private RücklagenBestand _bestandActive;
            private readonly Lib.DB.Database _database = Global.Database;

            public MyViewModel(int wohnungId)
            {
                _beständeDeleted = new List<RücklagenBestand>();
                // The collection is set before any filtering, so it is never null for the binding.
                _bestände = Bestände = new ObservableCollection<RücklagenBestand>();

                var wohnung = new WohnungenManager(_database).Select(wohnungId);
                if (wohnung == null) throw new NullReferenceException($"Wohnung mit Id={wohnungId} wurde nicht gefunden!");

                Bezeichnung = wohnung.BezeichnungMitNummer;
                var gebäude = new GebäudenManager(_database).Select(wohnung.GebäudeId);
                if (gebäude == null) throw new NullReferenceException($"Gebäude mit Id={wohnung.GebäudeId} wurde nicht gefunden!");
                // The building's Nebenkosten accounting period is the filter for the current
                // Wirtschaftsjahr and the date range copied into the Von/Bis fields for it.
                _wirtschaftsjahrPeriode = gebäude.AbrechnungsperiodeNebenkosten.Periode;
                _beständeAll = GetAlleBestände(wohnung.Id, wohnung.GebäudeId);

                var gebäudekonten = new GebäudekontenManager(_database).SelectByGebäude(gebäude.Id);

                // When this differs from the field's current value, the setter runs
                // PeriodeTypeChanged, which sets the date range and fills the grid.
                PeriodeType = PeriodeTypen.AtkuellesWirtschaftjahr;
            }

            public string Bezeichnung { get; }

            [NotNull]
            public ObservableCollection<RücklagenBestand> Bestände
            {
                get { return _bestände; }
                set
                {
                    if (Equals(value, _bestände)) return;
                    _bestände = value;
                    OnPropertyChanged("Bestände");
                }
            }

            public RücklagenBestand Bestand
            {
                get { return _bestand; }
                set
                {
                    if (Equals(value, _bestand)) return;
                    _bestand = value;
                    OnPropertyChanged("Bestand");
                }
            }

            public RücklagenBestand BestandActive
            {
                get { return _bestandActive; }
                set
                {
                    if (Equals(value, _bestandActive)) return;
                    _bestandActive = value;
                    OnPropertyChanged("BestandActive");
                }
            }

            public PeriodeTypen PeriodeType
            {
                get { return _periodeType; }
                set
                {
                    if (value == _periodeType) return;
                    _periodeType = value;
                    OnPropertyChanged("PeriodeType");
                    PeriodeTypeChanged();
                }
            }

            public DateTime ZeitraumVon
            {
                get { return _zeitraumVon; }
                set
                {
                    if (value.Equals(_zeitraumVon)) return;
                    _zeitraumVon = value;
                    OnPropertyChanged("ZeitraumVon");
                    // Each date change refilters; under the Wirtschaftsjahr type GetFilterPeriode
                    // ignores these dates. Under NachZeitraum, e.g. Von 01.02 of the next year
                    // against Bis 31.12, the filter throws, the error is reported through
                    // OnException and the grid keeps its previous content.
                    FillGridMitException();
                }
            }

            public DateTime ZeitraumBis
            {
                get { return _zeitraumBis; }
                set
                {
                    if (value.Equals(_zeitraumBis)) return;
                    _zeitraumBis = value;
                    OnPropertyChanged("ZeitraumBis");
                    FillGridMitException();
                }
            }

            public bool FilterZeitraumEnabled
            {
                get { return _filterZeitraumEnabled; }
                set
                {
                    if (value == _filterZeitraumEnabled) return;
                    _filterZeitraumEnabled = value;
                    OnPropertyChanged("FilterZeitraumEnabled");
                }
            }

            public bool DataChanged()
            {
                var list = GetChangeList();
                var result = list.Count > 0;
                return result;
            }

            /// <summary>
            /// Returns true or throws; validation covers deleted entries as well.
            /// </summary>
            public bool SaveData()
            {
                var list = GetChangeList();

                if (list.Count > 0)
                    if (DataOk(list))
                    {
                        new RücklagenbestandManager(_database).Update(list);
                    }

                return true;
            }

            public void DeleteRecord()
            {
                // Falls back to the active row when no row is selected.
                if (Bestand == null && BestandActive != null)
                {
                    Bestand = BestandActive;
                }

                if (Bestand == null) throw new ApplicationException("Wählen Sie bitte ein Datensatz zum löschen!");
                // The record is marked Deleted, remembered for saving and removed from the master
                // list; the grid is then rebuilt so it disappears under any filter. No
                // confirmation is asked.
                Bestand.EditState = EditState.Deleted;
                _beständeDeleted.Add(Bestand);
                _beständeAll.Remove(Bestand);
                FillGrid();
            }

            private bool DataOk([NotNull] List<RücklagenBestand> list)
            {
                // Null entries are skipped; e.g. an entry with BestandIst of -5 blocks the whole
                // save.
                var listNegativ = list.FindAll(x => x != null && (x.BestandIst < 0 || x.BestandSoll < 0));
                if (listNegativ.Count > 0)
                {
                    throw new ApplicationException("Negative Werte sind nicht erlaubt!");
                }

                return true;
            }

            [NotNull]
            private List<RücklagenBestand> GetChangeList()
            {
                var result = new List<RücklagenBestand>();
                result.AddRange(_beständeDeleted);
                // Taken from the master list, not the filtered grid, so edits in rows hidden by
                // the current filter are still counted and saved.
                result.AddRange(_beständeAll.FindAll(x => x != null &&  x.EditState != EditState.Unchanged));
                return result;
            }

            private void PeriodeTypeChanged()
            {
                // The date fields are editable only for the NachZeitraum type.
                FilterZeitraumEnabled = PeriodeType == PeriodeTypen.NachZeitraum;

                // Only the Wirtschaftsjahr type overwrites the dates; switching to NachZeitraum
                // keeps the last range.
                if (PeriodeType == PeriodeTypen.AtkuellesWirtschaftjahr)
                {
                    ZeitraumVon = _wirtschaftsjahrPeriode.Von;
                    ZeitraumBis = _wirtschaftsjahrPeriode.Bis;
                }

                FillGridMitException();
            }

            [NotNull]
            private List<RücklagenBestand> GetAlleBestände(int wohnungId, int gebäudeId)
            {
                var beständeAll = new RücklagenbestandManager(_database).SelectByWohnung(wohnungId);
                var kontenAll = new GebäudekontenManager(_database).SelectByGebäude(gebäudeId);
                // Inner join on GebäudekontoId: balances without a matching account of the
                // building keep their account name unchanged but stay in the returned list,
                // because the original list is returned, not the join.
                var joins = beständeAll.Join(kontenAll, bestand => bestand.GebäudekontoId, konto => konto.Id, (bestand, konto) => new {bestand, konto});
                foreach (var join in joins)
                {
                    join.bestand.GebäudekontoBezeichnung = join.konto.Bezeichnung;
                }
                return beständeAll;
            }

            private void FillGridMitException()
            {
                try
                {
                    FillGrid();
                }
                catch (Exception ex)
                {
                    OnException(ex);
                }
            }

            private void FillGrid()
            {
                // Both period bounds are inclusive, e.g. for 01.01–31.12 an entry dated 31.12 is
                // shown.
                var all = _beständeAll.FindAll(x => x != null);
                var periode = GetFilterPeriode();
                if (periode != null)
                {
                    all = all.FindAll(x => x != null && x.BestandAm >= periode.Von && x.BestandAm <= periode.Bis);
                }

                // Sorted with the default comparer of RücklagenBestand.
                all.Sort();
                Bestände = new ObservableCollection<RücklagenBestand>(all);
            }

            [CanBeNull]
            private Periode GetFilterPeriode()
            {
                // Any period type other than these two returns null, which shows all entries
                // unfiltered.
                if (PeriodeType == PeriodeTypen.AtkuellesWirtschaftjahr) // Wirtschaftsjahr
                {
                    return _wirtschaftsjahrPeriode;
                }
                if (PeriodeType == PeriodeTypen.NachZeitraum) // Zeitraum
                {
                    if (ZeitraumVon > ZeitraumBis)
                    {
                        throw new ApplicationException("Das Datum 'Von' darf nicht hinter dem Datum 'Bis' liegen.");
                    }
                    return new Periode(ZeitraumVon, ZeitraumBis);
                }

                return null;
            }
        }
    }
}
