/*
 * Shows a modal overview of the Mieter and Eigentümer contracts of one apartment given by
 * wohnungId. The view model loads addresses once, then loads the apartment's Mieter and Eigentümer
 * records, completes their addresses from the cached lists and wraps each in a Vertrag row. Rows
 * are ordered Mieter first, then Eigentümer, each group by newest Von first. A double-click or the
 * edit button opens DlgVertragsperiode for the selected row's underlying record. The view model
 * subscribes to static update-finished events of both managers to reload the grid, and the dialog
 * unsubscribes them when it is closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infragistics.Windows.DataPresenter;
using Lib;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;
using Lib.ViewModels;

using WpfControls.Controls;
using WpfElements;

namespace WpfControls.Forms
{
    /// <summary>
    /// Interaction logic for DlgVertragsübersicht.xaml
    /// </summary>
    public partial class DlgVertragsübersicht
    {

        /// <summary>
        /// Created in the constructor and used as the DataContext.
        /// </summary>
        [NotNull]
        private readonly MyViewModel _model;

        /// <summary>
        /// wohnungId is passed unchanged to the view model, which queries only that apartment's
        /// records.
        /// </summary>
        public static void ShowMe([NotNull] System.Windows.Window owner, int wohnungId)
        {
            var form = new DlgVertragsübersicht(wohnungId) { Owner = owner };
            form.ShowDialog();
        }

        /// <summary>
        /// Initialisiert ein neues Objekt der Klasse <see cref="DlgVertragsübersicht"/>.
        /// </summary>
        public DlgVertragsübersicht(int wohnungId)
        {
            try
            {
                // The finally block resets the wait cursor even if loading throws.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                InitializeComponent();
                SourceInitialized += (sender, args) => this.HideMinimizeAndMaximizeButtons();
                _model = new MyViewModel(wohnungId);
                DataContext = _model;
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        private void BtnClose_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        private void Grid_doubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Edit();
        }

        /// <summary>
        /// Requires a selected row and passes its Original record together with the current Mieters
        /// and Eigentümers lists. The grid is not reloaded here; the view model reloads when the
        /// managers raise UpdateTransactionBeendet.
        /// </summary>
        private void Edit()
        {
            try
            {
                if (_model.Vertrag == null)
                {
                    throw new ApplicationException("Wählen Sie bitte ein Vertrag!");
                }
               DlgVertragsperiode.ShowMe(this, _model.Vertrag.Original, _model.Mieters, _model.Eigentümers);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnEdit_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Edit();
        }

        /// <summary>
        /// Alle benutzten Ressourcen freigeben.
        /// </summary>
        private void Dispose()
        {
            _model.Dispose();
        }

        /// <summary>
        /// Closed fires once closing is final, so the subscriptions are removed exactly at the end
        /// of the window's life.
        /// </summary>
        private void DlgVertragsübersicht_OnClosed(object sender, EventArgs e)
        {
            Dispose();
        }

        private void ShowException([NotNull] Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.VertragsperiodenÄndern);
        }

        private void Dlg_OnKeyDown(object sender, [NotNull] System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }
        }

        /// <summary>
        /// Keeps the grid rows and the Mieter and Eigentümer lists that Edit passes on, and reloads
        /// them whenever either manager reports a finished update.
        /// </summary>
        public class MyViewModel : BaseViewModel
        {

            private readonly Database _database;
            private readonly int _wohnungId;

            /// <summary>
            /// Loaded once in the constructor and reused by every reload.
            /// </summary>
            [NotNull]
            private readonly List<Adresse> _adressen;

            [NotNull]
            private readonly List<MieterAdresse> _mieterAdressen;

            [NotNull]
            private readonly List<EigentümerAdresse> _eigentümerAdressen;

            [NotNull]
            private List<Vertrag> _verträge;

            /// <summary>
            /// The row Edit acts on. Setting VertragActive copies its value here.
            /// </summary>
            private Vertrag _vertrag;
            [NotNull]
            private List<Mieter> _mieters;

            [NotNull]
            private List<Eigentümer> _eigentümers;

            private Vertrag _vertragActive;

            public MyViewModel(int wohnungId)
            {
                _database = Global.Database;
                _wohnungId = wohnungId;
                _adressen = new AdressenManager(_database).Select();
                _mieterAdressen = new MieteradressenManager(_database).Select();
                _eigentümerAdressen = new EigentümeradressenManager(_database).Select();
                var parameter = GetMietersUndEigentümers();
                _verträge = GetVerträge(parameter);
                _mieters = parameter.Mieters;
                _eigentümers = parameter.Eigentümers;
                // Subscribes only after the initial load has filled every list.
                AddEvents();
            }

            private void AddEvents()
            {
                MieterManager.UpdateTransactionBeendet += MieterManager_UpdateTransactionBeendet;
                EigentümerManager.UpdateTransactionBeendet += EigentümerManager_UpdateTransactionBeendet;
            }

            private void RemoveEvents()
            {
                MieterManager.UpdateTransactionBeendet -= MieterManager_UpdateTransactionBeendet;
                EigentümerManager.UpdateTransactionBeendet -= EigentümerManager_UpdateTransactionBeendet;
            }

            /// <summary>
            /// Both handlers run the same full reload.
            /// </summary>
            private void EigentümerManager_UpdateTransactionBeendet(object sender, EventArgs e)
            {
                FillGrid();
            }

            private void MieterManager_UpdateTransactionBeendet(object sender, EventArgs e)
            {
                FillGrid();
            }

            public void Dispose()
            {
                RemoveEvents();
            }

            [NotNull]
            public List<Mieter> Mieters
            {
                get { return _mieters; }
            }

            [NotNull]
            public List<Eigentümer> Eigentümers
            {
                get { return _eigentümers; }
            }

            [NotNull]
            public List<Vertrag> Verträge
            {
                get { return _verträge; }
                set
                {
                    if (Equals(value, _verträge))
                        return;
                    _verträge = value;
                    OnPropertyChanged();
                }
            }

            public Vertrag Vertrag
            {
                get { return _vertrag; }
                set
                {
                    if (Equals(value, _vertrag))
                        return;
                    _vertrag = value;
                    OnPropertyChanged();
                }
            }

            public Vertrag VertragActive
            {
                get { return _vertragActive; }
                set
                {
                    if (Equals(value, _vertragActive))
                        return;
                    _vertragActive = value;
                    OnPropertyChanged();
                    Vertrag = VertragActive;
                }
            }

            /// <summary>
            /// Verträge goes through its setter so the grid is notified. The two lists are replaced
            /// without notification and are read by Edit at click time. Vertrag keeps pointing to a
            /// wrapper from the previous load.
            /// </summary>
            private void FillGrid()
            {
                var parameter = GetMietersUndEigentümers();
                Verträge = GetVerträge(parameter);
                _mieters = parameter.Mieters;
                _eigentümers = parameter.Eigentümers;
            }

            /// <summary>
            /// Null entries are skipped. For example, Mieter starting in 2020 and 2015 and an
            /// Eigentümer starting in 2010 give the rows Mieter 2020, Mieter 2015, Eigentümer 2010.
            /// </summary>
            [NotNull]
            private static List<Vertrag> GetVerträge([NotNull] MieterUndEigentümer parameter)
            {
                var result = new List<Vertrag>();
                foreach (Mieter mieter in parameter.Mieters.Where(x => x != null).OrderByDescending(x => x.Von))
                {
                    result.Add(new Vertrag(mieter));
                }
                foreach (Eigentümer eigentümer in parameter.Eigentümers.Where(x => x != null).OrderByDescending(x => x.Von))
                {
                    result.Add(new Vertrag(eigentümer));
                }
                return result;
            }

            /// <summary>
            /// Both queries are limited to _wohnungId, and the cached address lists are handed to
            /// each manager's KomplettiereAdressen.
            /// </summary>
            [NotNull]
            private MieterUndEigentümer GetMietersUndEigentümers()
            {
                var mieters =  new MieterManager(_database).SelectByWohnung(_wohnungId);
                var eigentümers =  new EigentümerManager(_database).SelectByWohnung(_wohnungId);

                MieterManager.KomplettiereAdressen(mieters, _mieterAdressen, _adressen);
                EigentümerManager.KomplettiereAdressen(eigentümers, _eigentümerAdressen, _adressen);
                return new MieterUndEigentümer(mieters, eigentümers);
            }

        }

        /// <summary>
        /// Wraps an IVertrag for display. Every property reads through to the original on each
        /// access, so later changes to that same object show up.
        /// </summary>
        public class Vertrag : BaseViewModel
        {
            [NotNull]
            private readonly IVertrag _original;

            public Vertrag([NotNull] IVertrag vertrag)
            {
                _original = vertrag;
            }

            [NotNull]
            public IVertrag Original
            {
                get { return _original; }
            }

            /// <summary>
            /// Produces, for example, "Mieter: " followed by BezeichnungOhneDatum, or "Eigentümer:
            /// " when IstMieter is false.
            /// </summary>
            public string Bezeichnung
            {
                get
                {
                    string typBezeichnung = Original.IstMieter ? "Mieter" : "Eigentümer";
                    return typBezeichnung + ": " + Original.BezeichnungOhneDatum;
                }
            }

            public DateTime Von
            {
                get { return _original.Von; }
            }

            /// <summary>
            /// An end date of 31.12.3000 is shown as "&lt;offen&gt;". Any other date is formatted
            /// with ToShortDateString in the current culture.
            /// </summary>
            public string Bis
            {
                get { return _original.Bis == new DateTime(3000, 12, 31) ? "<offen>" : _original.Bis.ToShortDateString(); }
            }

        }
    }
}
