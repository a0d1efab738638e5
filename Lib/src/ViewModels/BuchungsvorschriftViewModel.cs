/*
 * Edits one booking rule (Main) together with its distribution rows (Verteilungen), where each row
 * holds an account of the chosen account type and an optional amount. Assigning Main re-subscribes
 * the rule's building, split and amount events, syncs KontoTyp and NoSplit, records the building
 * id and reloads the flat list (_wohnungen), which GetKonten needs before it can build the account
 * list. FillKontenUndGrid then rebuilds Konten and the rows, reading stored rows only for a saved
 * rule whose building and type are unchanged. Speichern validates the rule, may ask the user
 * through Beabsichtigt, writes the rule only when something changed, and reloads it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Extensions;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels
{
    /// <summary>
    /// Representiert das "Secondary" Viewmodel dlgBookingRule.xaml
    /// </summary>
    public class BuchungsvorschriftViewModel : BaseViewModel
    {
        /// <summary>
        /// Taken from Global.Database in the constructor and used for every manager this class
        /// creates.
        /// </summary>
        [NotNull] private readonly Database _database;

        /// <summary>
        /// Secondary properties are the items in the dialog that does not represent the "main type" 
        /// (Miete, Eigentümer, Umlage).  therefore we need a separate property that refreshes its content
        /// according to the selected main type.
        /// </summary>
        [NotNull]
        private List<GebäudeViewModel> _gebäuden;
        /// <summary>
        /// Flats of Main's building, reloaded on every Main assignment and building change;
        /// GetKonten throws while this is null.
        /// </summary>
        private List<Wohnung> _wohnungen;
        [NotNull]
        private ObservableCollection<IComboViewModel> _konten;
        /// <summary>
        /// True only while FillRule runs, so the KontoTyp change caused by the new rule does not
        /// rebuild accounts and rows a second time before FillRule does it itself.
        /// </summary>
        private bool _internalChange;
        private BuchungskontoType _kontoTyp;

        /// <summary>
        /// Die Collection aller möglichen Verteilungen, in der Regel
        /// nur ein Eintrag. Jedenfalls wird immer angezeigt wenn "noSplit". 
        /// Wenn aber split, dann soll der/die Benutzer/in weitere einträge hinzufügen
        /// oder auch löschen
        /// </summary>
        [NotNull]
        private ObservableCollection<MyZiel> _verteilungen;
        private MyZiel _verteilung;
        private MyZiel _verteilungActive;

        /// <summary>
        /// the main ruling object we want to save.
        /// either (one of) the "split" entries or the single main noSplit-entry
        /// </summary>
        [NotNull]
        private Buchungsregel _main;

        /// <summary>
        /// Grid row for one distribution: Id is the account id of the current KontoTyp, Betrag is
        /// the split amount, and Original is the database object the row was created from.
        /// </summary>
        public class MyZiel : INotifyPropertyChanged
        {
            private double? _betrag;
            private int _id;

            public MyZiel(Buchungsregelverteilung verteilung)
            {
                Original = verteilung;
            }

            /// <summary>
            /// the corresponding object in the database
            /// </summary>
            public Buchungsregelverteilung Original { get; }

            /// <summary>
            /// A row counts as changed when its Original is not Unchanged, its amount differs, or
            /// its account id differs; a nullable account id of null never equals Id, so that case
            /// also counts as changed.
            /// </summary>
            public bool DataChanged()
            {
                if (Original.EditState != EditState.Unchanged) return true;
                if (!Original.Betrag.Equals(Betrag)) return true;
                var id = Original.GetKontoId();
                if (id != Id) return true;
                return false;
            }

            public string Bezeichnung => "TestBezeichnung";

            public int Id
            {
                get => _id;
                set
                {
                    if (value == _id) return;
                    _id = value;
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// Null means no amount was entered; KonvertZielZuVerteilung keeps it only for split
            /// rules.
            /// </summary>
            public double? Betrag
            {
                get => _betrag;
                set
                {
                    if (value.Equals(_betrag)) return;
                    _betrag = value;
                    OnPropertyChanged();
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            [NotifyPropertyChangedInvocator]
            protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(
                    this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Loads the active buildings and starts with a default rule for the given building, or the
        /// first building when gebäudeId is null. Throws when there is no database or no usable
        /// building.
        /// </summary>
        public BuchungsvorschriftViewModel(int? gebäudeId)
        {
            Logger.Log("BuchunungsvorschriftViewModel.Constructor()");
            Logger.IndentLevel++;

            _database = Global.Database ?? throw new NullReferenceException("Global.Database");

            _gebäuden = GebäudeViewModel.GetList(new GebäudenManager(_database).SelectSortiertAktive());
            if (Gebäuden.Count == 0 || Gebäuden[0] == null)
            {
                throw new NullReferenceException("Gebäuden sind nicht ausgefüllt!");
            }

            var main = Buchungsregel.GetDefaultRegel();
            main.GebäudeId = gebäudeId ?? Gebäuden[0].Id;
            main.Constructed();

            // Assigning through the property runs the setter's side effects: event subscription,
            // KontoTyp and NoSplit sync, and the flat list that GetKonten needs on the next line.
            Main = main;
            _main = main;

            // Both collections are filled directly here, so no change notification is raised while
            // the object is being built.
            _konten = new ObservableCollection<IComboViewModel>(GetKonten(Main.GebäudeId));
            _verteilungen = new ObservableCollection<MyZiel>(GetRegelverteilungen());

            Logger.IndentLevel--;
            Logger.Log("BuchunungsvorschriftViewModel.Constructor()-finisch");
        }

        /// <summary>
        /// Raised by OnMöglicheFehler to ask the user a question. The handler writes its answer
        /// into FrageEventArgs.IntResult.
        /// </summary>
        public event EventHandler<FrageEventArgs> Beabsichtigt;

        /// <summary>
        /// Setzt die Summe der Verteilungen und aktualisiert den noch zu verteilenden Betrag.
        /// </summary>
        public void NeueSumme(double summe)
        {
            // Example: with Main.Betrag 100 and summe 80, NochZuVerteilen becomes 20. The
            // remainder is shown only for split rules, because NochZuVerteilenVisible requires
            // Main.MitSplit.
            _summe = summe;
            RefreshZuVerteilen();
        }

        /// <summary>
        /// Sum of the distribution amounts as last passed in by the caller; this class does not
        /// compute it from Verteilungen.
        /// </summary>
        private double _summe;

        /// <summary>
        /// Shows an existing rule. The finally block resets _internalChange even if loading
        /// accounts or rows throws, so later user changes of the type still rebuild the grid.
        /// </summary>
        public void FillRule([NotNull] Buchungsregel buchungsregel)
        {
            Logger.Log("BuchunungsvorschriftViewModel.FillRule()");
            Logger.IndentLevel++;
            try
            {
                _internalChange = true;

                // Nur die Daten von der gegebenen Regel setzen, 
                // Konten und Verteilungen werden danach gesondert gesetzt
                Main = buchungsregel;

                // Rebuilt explicitly because KontoTypChanged was suppressed. A changed building or
                // type also makes GetRegelverteilungen skip the stored rows.
                FillKontenUndGrid();
            }
            finally
            {
                _internalChange = false;

                Logger.IndentLevel--;
                Logger.Log("BuchunungsvorschriftViewModel.FillRule()-finisch");
            }
        }

        /// <summary>
        /// Prefills a new, unsaved rule from a bank statement line. Each non-empty field is marked
        /// Exakt, the purpose text is marked Enthällt, and the amount is always Exakt, even when it
        /// is null.
        /// </summary>
        public void FillRuleAusKontoauszug([NotNull] KontoauszugPosition position)
        {
            Logger.Log("BuchunungsvorschriftViewModel.FillRuleAusKontoauszug()");
            Logger.IndentLevel++;

            // die Daten welche vielleicht schon im Kontoauszug erkennbar sind setzen
            var rule = new Buchungsregel
            {
                Bezeichnung = position.Inhaber.SubstringMax(50),
                Iban = position.Iban,
            };
            if (!string.IsNullOrEmpty(rule.Iban)) rule.IbanRelevanz = BuchungsvorschriftRelevanz.Exakt;
            rule.Bic = position.Bic;
            if (!string.IsNullOrEmpty(rule.Bic)) rule.BicRelevanz = BuchungsvorschriftRelevanz.Exakt;
            rule.Inhaber = position.Inhaber;
            if (!string.IsNullOrEmpty(rule.Inhaber)) rule.InhaberRelevanz = BuchungsvorschriftRelevanz.Exakt;
            rule.Betreff = position.Verwendungszweck?.Trim();
            if (!string.IsNullOrEmpty(rule.Betreff)) rule.BetreffRelevanz = BuchungsvorschriftRelevanz.Enthällt;
            rule.Betrag = position.Betrag;
            rule.BetragRelevanz = BuchungsvorschriftRelevanz.Exakt;

            // An unsaved rule always starts on the first building in the list, not on the building
            // passed to the constructor.
            rule.GebäudeId = GetErsteGebäude().Id;

            rule.Constructed();

            Main = rule;

            // Main.Id is 0 here, so GetRegelverteilungen does not query the database and produces
            // a single default row.
            FillKontenUndGrid();

            Logger.IndentLevel--;
            Logger.Log("BuchunungsvorschriftViewModel.FillRuleAusKontoauszug-Finisch");
        }

        /// <summary>
        /// Returns the first entry of the building list and throws when that list is null, empty,
        /// or starts with null.
        /// </summary>
        [NotNull] private GebäudeViewModel GetErsteGebäude()
        {
            if (_gebäuden == null || _gebäuden.Count == 0 || _gebäuden[0] == null)
                throw new NullReferenceException("Gebäuden sind nicht ausgefüllt!");

            return _gebäuden[0];
        }

        /// <summary>
        /// Einen leeren Eintrag hinzufügen. der Benutzer muss noch ausfüllen.
        /// flag = weitereVerteilung = true
        /// </summary>
        /// <returns>der hinzugefügter Eintrag in der Version ViewModel</returns>
        public MyZiel AddVerteilung()
        {
            // A new row defaults to the first account in Konten, so at least one account is
            // required. DeleteErlaubt is re-announced because the row count changed.
            if (Konten == null || Konten.Count == 0 || Konten[0] == null)
            {
                throw new ApplicationException("Es existieren keine Konten für dieses Gebäude und Kontotyp.");
            }

            var newRegel = new MyZiel(new Buchungsregelverteilung())
            {
                Id = Konten[0].Id
            };

            Verteilungen.Add(newRegel);
            OnPropertyChanged(nameof(DeleteErlaubt));
            return newRegel;
        }

        /// <summary>
        /// Removes the selected row and refuses to drop the last one. When no row is explicitly
        /// selected, the implicit row VerteilungActive is adopted as the selection first.
        /// </summary>
        public void DeleteVerteilung()
        {
            if (Verteilungen.Count > 1)
            {
                if (Verteilung == null && VerteilungActive != null)
                {
                    Verteilung = VerteilungActive;
                }

                if (Verteilung == null)
                {
                    throw new ApplicationException("Wählen Sie bitte eine Zeile aus!");
                }

                Verteilungen.Remove(Verteilung);
                OnPropertyChanged(nameof(DeleteErlaubt));
            }
            else
            {
                throw new ApplicationException("Es muss mindestens ein Eintrag bleiben!");
            }
        }

        /// <summary>
        /// gibt zurück, ob was geändert wurde.  
        /// </summary>
        public bool Speichern()
        {
            // Returns true only when the rule passed validation, was changed and has been written.
            // A negative answer to the question in DataOk, or no change at all, returns false
            // without writing.
            Logger.Log("BuchunungsvorschriftViewModel.Speichern()");
            Logger.IndentLevel++;

            var ret = false;

            // DataOk runs first, so validation errors are thrown even when nothing has changed.
            if (DataOk() && DataChanged())
            {
                // Copies the grid rows into Main.Verteilungen before the update, so the stored
                // rows match the screen.
                var retinner = GetDatenFürUpdate();

                ret = true;
                var mgr = new BuchungsregelManager(_database);
                mgr.UpdateKomplett(retinner);
                // The rule is read back by its Id and assigned as Main, which re-subscribes events
                // and rebuilds accounts and rows from the stored state.
                Main = mgr.SelectKomplett(retinner.Id); // neu selecten
                FillKontenUndGrid();
            }

            Logger.IndentLevel--;
            Logger.Log("BuchunungsvorschriftViewModel.Speichern()-finisch");

            return ret;
        }

        /// <summary>
        /// Hat sich was geändert?
        /// </summary>
        public bool DataChanged()
        {
            // Reports a change when the rule itself is edited, when it carries no distributions
            // (null or empty), or when VerteilungenChanged finds a differing row count or a
            // changed row.
            if (Main.EditState != EditState.Unchanged) return true;

            if (Main.Verteilungen == null)
            {
                return true;
            }
            if (Main.Verteilungen.Count == 0)
            {
                return true;
            }

            if (VerteilungenChanged()) return true;

            return false;
        }

        [NotNull]
        public Buchungsregel Main
        {
            get => _main;

            set
            {
                // Handlers are removed from the outgoing rule first; otherwise events from a
                // replaced rule would keep refreshing this view model.
                if (Equals(value, _main)) return;
                if (_main != null)
                {
                    _main.GebäudeGeändert -= _main_GebäudeGeändert;
                    _main.SplitGeändert -= _main_SplitGeändert;
                    _main.BetragGeändert -= _main_BetragGeändert;
                }

                _main = value;

                OnPropertyChanged();
                // Setting KontoTyp can rebuild accounts and rows through KontoTypChanged, unless
                // _internalChange is set.
                KontoTyp = _main.BuchungskontoType;
                NoSplit = !_main.MitSplit; // keine Verteilung gewünscht
                // Remembered so GetRegelverteilungen can tell when the building has been changed
                // since this rule was loaded.
                _gebäudeIdOriginal = _main.GebäudeId;
                _main.GebäudeGeändert += _main_GebäudeGeändert;
                _main.SplitGeändert += _main_SplitGeändert;
                _main.BetragGeändert += _main_BetragGeändert;
                FillWohnungen();
            }
        }

        /// <summary>
        /// A new rule amount changes the remainder still to be distributed.
        /// </summary>
        private void _main_BetragGeändert(object sender, EventArgs e)
        {
            RefreshZuVerteilen();
        }

        private double _nochZuVerteilen;

        public double NochZuVerteilen
        {
            get => _nochZuVerteilen;
            set
            {
                if (value.Equals(_nochZuVerteilen)) return;
                _nochZuVerteilen = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(NochZuVerteilenVisible));
            }
        }

        /// <summary>
        /// Hidden for non-split rules and for remainders of at most one cent either way, for
        /// example a remainder of 0.004 caused by floating-point sums.
        /// </summary>
        public bool NochZuVerteilenVisible => Main.MitSplit && Math.Abs(NochZuVerteilen) > 0.01;

        /// <summary>
        /// Drives the delete button and matches DeleteVerteilung's rule that the last row must
        /// remain.
        /// </summary>
        public bool DeleteErlaubt => Verteilungen.Count > 1;

        private bool _noSplit;

        public bool NoSplit
        {
            get => _noSplit;
            private set
            {
                if (value == _noSplit) return;
                _noSplit = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Enabling split forces the amount match to Exakt, because VerteilungenOk then requires a
        /// rule amount to compare against the sum of the rows.
        /// </summary>
        private void _main_SplitGeändert(object sender, EventArgs e)
        {
            NoSplit = !Main.MitSplit;
            OnPropertyChanged(nameof(NochZuVerteilenVisible));  
            if (Main.MitSplit)
            {
                Main.BetragRelevanz = BuchungsvorschriftRelevanz.Exakt;
            }
        }

        /// <summary>
        /// A building change invalidates both the flats and the accounts, so both are reloaded. The
        /// grid also falls back to a default row, since the building no longer matches
        /// _gebäudeIdOriginal.
        /// </summary>
        private void _main_GebäudeGeändert(object sender, IntCancelEventArgs e)
        {
            FillWohnungen();
            FillKontenUndGrid();
        }

        /// <summary>
        /// A changed type switches which kind of account the rows refer to. Errors from the rebuild
        /// go to OnException instead of propagating to the caller.
        /// </summary>
        public BuchungskontoType KontoTyp
        {
            get => _kontoTyp;
            set
            {
                if (value == _kontoTyp) return;
                _kontoTyp = value;
                OnPropertyChanged();

                try
                {
                    KontoTypChanged();
                }
                catch (Exception ex)
                {
                    OnException(ex);
                }
            }
        }

        [NotNull]
        public List<GebäudeViewModel> Gebäuden
        {
            get => _gebäuden;
            set
            {
                if (Equals(value, _gebäuden)) return;
                _gebäuden = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Writes through to Main and reloads only the flat list; accounts and rows are not rebuilt
        /// by this setter.
        /// </summary>
        public int GebäudeId
        {
            get => _main.GebäudeId;
            set
            {
                if (value == _main.GebäudeId) return;
                _main.GebäudeId = value;
                OnPropertyChanged();

                GebäudeChanged();
            }
        }

        [NotNull]
        public ObservableCollection<IComboViewModel> Konten
        {
            get => _konten;
            set
            {
                if (Equals(value, _konten)) return;
                _konten = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Die Collection aller möglichen Verteilungen, in der Regel
        /// nur ein Eintrag. Jedenfalls wird immer angezeigt wenn "noSplit". 
        /// Wenn aber split, dann soll der/die Benutzer/in weitere einträge hinzufügen
        /// oder auch löschen
        /// </summary>
        [NotNull]
        public ObservableCollection<MyZiel> Verteilungen
        {
            // Replaced as a whole by FillGrid and changed in place by AddVerteilung and
            // DeleteVerteilung; both paths re-announce DeleteErlaubt.
            get => _verteilungen;
            set
            {
                if (Equals(value, _verteilungen)) return;
                _verteilungen = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(DeleteErlaubt));
            }
        }

        /// <summary>
        /// the explicit selection of rule element in imte view
        /// </summary>
        public MyZiel Verteilung
        {
            get => _verteilung;
            set
            {
                if (Equals(value, _verteilung)) return;
                _verteilung = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// the implicit selection of rule ... element in imte view. For Delete button only.
        /// </summary>
        public MyZiel VerteilungActive
        {
            get => _verteilungActive;
            set
            {
                if (Equals(value, _verteilungActive)) return;
                _verteilungActive = value;
                OnPropertyChanged();
            }
        }

        private void RefreshZuVerteilen()
        {
            // A null rule amount counts as 0, so with no amount and summe 50 the remainder is -50.
            NochZuVerteilen = Main.Betrag.GetValueOrDefault() - _summe;
        }

        /// <summary>
        /// Replaces Main.Verteilungen with new objects built from the grid rows and returns the
        /// same Main instance.
        /// </summary>
        [NotNull]
        private Buchungsregel GetDatenFürUpdate()
        {
            var list = new List<Buchungsregelverteilung>();

            foreach (var ziel in Verteilungen)
            {
                list.Add(KonvertZielZuVerteilung(ziel));
            }

            Main.Verteilungen = list;

            return Main;
        }

        /// <summary>
        /// Konvertiert einen MyZiel zu einer Buchungsregelverteilung
        /// </summary>
        private Buchungsregelverteilung KonvertZielZuVerteilung([NotNull] MyZiel ziel)
        {
            // The row's Id goes into the id field that matches KontoTyp, and any type other than
            // Mieter or Eigentümer is treated as an Umlagekonto. The amount is dropped for rules
            // without split.
            var ret = new Buchungsregelverteilung();

            switch (KontoTyp)
            {
                case BuchungskontoType.Mieter:
                    ret.MieterId = ziel.Id;
                    break;
                case BuchungskontoType.Eigentümer:
                    ret.EigentümerId = ziel.Id;
                    break;
                default:
                    ret.UmlagekontoId = ziel.Id;
                    break;
            }

            ret.Betrag = Main.MitSplit ? ziel.Betrag : null;
            return ret;
        }

        /// <summary>
        /// True wenn Anzahl oder Konto-Id in Verteilungen unterschiedlich ist!
        /// Wertemäßig (Betrag) evtl. gleich oder ungleich, das wird in dieser Funktion nicht abgedeckt.
        /// </summary>
        private bool VerteilungenChanged()
        {
            // Reports true when Main has no distributions or a different count from the grid.
            // Otherwise it returns true when any row reports DataChanged, which covers amount,
            // account id and edit state.
            var list =
                (from verteilung in Verteilungen orderby verteilung?.Id select verteilung).ToList();

            if (Main.Verteilungen == null || Main.Verteilungen.Count == 0)
            {
                return true;
            }

            if (Main.Verteilungen.Count != list.Count)
            {
                return true;
            }

            var ret = Verteilungen.ToList().Exists(x => x.DataChanged());

            return ret;
        }

        /// <summary>
        /// Wohnungsliste aktualisieren
        /// </summary>
        private void GebäudeChanged()
        {
            // Flats are the only thing refreshed here.
            FillWohnungen();
        }

        private void KontoTypChanged()
        {
            // Ignores changes set by FillRule while it fills the rule.
            if (_internalChange) return; // nur Änderungen von Außen (vom User)

            FillKontenUndGrid();
        }

        private int _gebäudeIdOriginal;

        private void FillKontenUndGrid()
        {
            FillKonten();
            FillGrid();
        }

        private void FillGrid()
        {
            Verteilungen = new ObservableCollection<MyZiel>(GetRegelverteilungen());
        }

        /// <summary>
        /// Die korrekte Liste der möglichen Verteilungen.
        /// </summary>
        [NotNull]
        private List<MyZiel> GetRegelverteilungen()
        {
            // Stored rows are read only for a saved rule (Id not 0) whose building and account
            // type still match what was loaded. After a switch of either, the old rows would point
            // at accounts of another building or kind.
            var list = Main.Id == 0 || Main.GebäudeId != _gebäudeIdOriginal || _main.BuchungskontoType != KontoTyp
                ? null // can't get from DB
                : new BuchungsregelverteilungenManager(_database).SelectByRegel(Main.Id);

            // fill the grid with corresponding rules
            var liste = GetRegelverteilungen(list);
            return liste;
        }

        /// <summary>
        /// Die korrekte Liste der möglichen Verteilungen.
        /// </summary>
        [NotNull]
        private List<MyZiel> GetRegelverteilungen([CanBeNull] List<Buchungsregelverteilung> list)
        {
            // Converts the stored rows into grid rows and skips null entries. When none remain and
            // accounts exist, one empty row on the first account is added; with no accounts the
            // result is an empty list.
            var ret = new List<MyZiel>();
            if (list != null)
            {
                foreach (var regelverteilung in list.Where(x => x != null))
                {
                    ret.Add(new MyZiel(regelverteilung)
                    {
                        Id = regelverteilung.GetKontoId().GetValueOrDefault(),
                        Betrag = regelverteilung.Betrag
                    });
                }
            }

            if (ret.Count == 0 && Konten.Count > 0)
            {
                if (Konten[0] == null) throw new NullReferenceException("Konten[0]");

                // einen leeren Eintrag hinzufügen
                ret.Add(new MyZiel(new Buchungsregelverteilung())
                {
                    Id = Konten[0].Id
                });
            }

            return ret;
        }

        /// <summary>
        /// Prüft und gibt bool = true wenn alles i.O. ist.
        /// stellt auch Fragen, wenn etwas unklar ist.
        /// wirft ApplicatonException wenn fehler entdeckt wird.
        /// </summary>
        private bool DataOk()
        {
            // Checks run in a fixed order: an Exakt amount of 0, an empty name, all options set to
            // Beliebig, a required field left empty, then the distributions. Each failure throws
            // ApplicationException. Only afterwards comes the question about fields that are
            // filled but set to Beliebig.
            var ret = true;
            string message;

            if (Main.BetragRelevanz == BuchungsvorschriftRelevanz.Exakt && Main.Betrag.GetValueOrDefault().Equals(0.0))
            {
                throw new ApplicationException("Bitte ein Betrag ungleich 0 eingeben!");
            }

            message = null;

            if (string.IsNullOrEmpty(Main.Bezeichnung))
            {
                throw new ApplicationException("Bitte geben Sie einen Namen für diese Buchungsregel an.");
            }

            // A rule with every option set to Beliebig would match any statement line, so it is
            // rejected.
            if (Main.IbanRelevanz == BuchungsvorschriftRelevanz.Beliebig &&
                Main.BicRelevanz == BuchungsvorschriftRelevanz.Beliebig &&
                Main.InhaberRelevanz == BuchungsvorschriftRelevanz.Beliebig &&
                Main.BetreffRelevanz == BuchungsvorschriftRelevanz.Beliebig &&
                Main.BetragRelevanz == BuchungsvorschriftRelevanz.Beliebig)
            {
                message = "Sie haben alle Optionen auf 'beliebig' gesetzt." + Environment.NewLine +
                          "Bitte stellen Sie wenigstens bei einer Angabe den Wert 'exakte Übereinstimmung' oder 'enthält' ein.";
                throw new ApplicationException(message);
            }

            // das sind nun alle Abbruchbedingungen
            if ((Main.IbanRelevanz == BuchungsvorschriftRelevanz.Beliebig || !string.IsNullOrEmpty(Main.Iban))
                && (Main.BicRelevanz == BuchungsvorschriftRelevanz.Beliebig || !string.IsNullOrEmpty(Main.Bic))
                && (Main.InhaberRelevanz == BuchungsvorschriftRelevanz.Beliebig || !string.IsNullOrEmpty(Main.Inhaber))
                && (Main.BetreffRelevanz == BuchungsvorschriftRelevanz.Beliebig || !string.IsNullOrEmpty(Main.Betreff))
                && (Main.BetragRelevanz == BuchungsvorschriftRelevanz.Beliebig || Main.Betrag != null))
            {
                // dann ist alles ok
            }
            else
            {
                message = "Wenn eine der Optionen nicht auf 'beliebig' steht, dann muss auch der Text für diese Option ausgefüllt sein!";
                throw new ApplicationException(message);
            }

            /////////////////
            // Verteilungen
            /////////////////
            VerteilungenOk();

            if (message != null)
                throw new ApplicationException(message);

            // nachfragen, ob gewünscht
            if ((Main.IbanRelevanz == BuchungsvorschriftRelevanz.Beliebig && !string.IsNullOrEmpty(Main.Iban))
                || (Main.BicRelevanz == BuchungsvorschriftRelevanz.Beliebig && !string.IsNullOrEmpty(Main.Bic))
                || (Main.InhaberRelevanz == BuchungsvorschriftRelevanz.Beliebig && !string.IsNullOrEmpty(Main.Inhaber))
                || (Main.BetreffRelevanz == BuchungsvorschriftRelevanz.Beliebig && !string.IsNullOrEmpty(Main.Betreff))
                || (Main.BetragRelevanz == BuchungsvorschriftRelevanz.Beliebig && Main.Betrag != null))
            {
                message = "Sie haben ein oder mehrere Optionen als 'beliebig' gekennzeichnet," + Environment.NewLine +
                          "aber die zugehörigen Eingabefelder ausgefüllt." + Environment.NewLine + "Ist das beabsichtigt?";
                var erg = OnMöglicheFehler(message);
                ret = erg == 0 || erg == (int)System.Windows.Forms.DialogResult.Yes;
            }

            return ret;
        }

        /// <summary>
        /// Wirft ApplicationException wenn was fehlt!
        /// </summary>
        private void VerteilungenOk()
        {
            // Always requires at least one row. Without split, exactly one row is allowed; with
            // split, the accounts must be distinct, the amounts must add up to the rule amount,
            // and no amount may be zero.
            if (Verteilungen.Count == 0)
            {
                throw new ApplicationException("Es muss mindestens eine Verteilung exisiteren!");
            }

            if (!Main.MitSplit)
            {
                // diese Buchungsregel enthällt nur einen Verteiler
                if (Verteilungen.Count > 1)
                {
                    throw new ApplicationException("Es darf nur eine Verteilung exisiteren!");
                }
            }
            else
            {
                // diese Buchungsregel enthällt mehrere Verteiler
                var list = Verteilungen.ToList();

                // sind alle Konten unterschiedlich?
                var x = (from verteilung in list
                         select verteilung?.Id).Distinct().ToList();
                // Example: two rows on account 3 give one distinct id, fewer than the two rows, so
                // this throws.
                if (x.Count < list.Count)
                {
                    throw new ApplicationException("Die Verteilungen müssen unterschiedliche Konten haben!");
                }

                // summe stimmt?
                var summe = list.Sum(z => z?.Betrag ?? 0.0);

                if (Main.Betrag == null) throw new ApplicationException("Betrag darf nicht leer sein!");
                // Pseudo-cent-Bereich nicht eindeutig zwischen decimal und double
                if (Math.Abs(summe - Main.Betrag.Value) > 0.001)
                {
                    throw new ApplicationException(
                        $"Regel-Betrag '{Main.Betrag:C}' muss exakt der Summe aller Verteilungen '{summe:C}' sein!");
                }

                // sind alle Beträge gefüllt?
                foreach (var verteilung in list.Where(verteilung => verteilung.Betrag.GetValueOrDefault().Equals(0.0)))
                {
                    throw new ApplicationException("Es dürfen keine leere Beträge in Verteilungen existieren!");
                }
            }
        }

        /// <summary>
        /// Returns 0 when nobody subscribes to Beabsichtigt; otherwise it returns the handler's
        /// IntResult.
        /// </summary>
        private int OnMöglicheFehler(string message)
        {
            var ret = 0;
            if (Beabsichtigt != null)
            {
                var evtArgs = new FrageEventArgs(message, null, true);
                Beabsichtigt(this, evtArgs);
                ret = evtArgs.IntResult;
            }

            return ret;
        }

        /// <summary>
        /// On failure the error goes to OnException and the previous Konten collection stays in
        /// place.
        /// </summary>
        private void FillKonten()
        {
            Logger.Log("BuchungsvorschriftViewModel.FillKonten()");
            Logger.IndentLevel++;
            try
            {
                Konten = new ObservableCollection<IComboViewModel>(GetKonten(Main.GebäudeId));
            }
            catch (Exception e)
            {
                OnException(e);
            }
            Logger.IndentLevel--;
            Logger.Log("BuchungsvorschriftViewModel.FillKonten()-finisch");
        }

        /// <summary>
        /// Liste aller Konten des Gebäudes zum gewählten Kontotyp
        /// </summary>
        [NotNull]
        private List<IComboViewModel> GetKonten(int gebäudeId)
        {
            // Builds the account list for the current KontoTyp. Tenants and owners are sorted by
            // Bezeichnung and built together with the flats; every other type loads Umlagekonten
            // and sorts them with List.Sort. Throws while _wohnungen is null.
            Logger.Log("BuchungsvorschriftViewModel.GetKonten()");
            Logger.IndentLevel++;
            if (_wohnungen == null) throw new NullReferenceException("_wohnungen");

            List<IComboViewModel> ret;
            switch (KontoTyp)
            {
                case BuchungskontoType.Mieter:
                    ret = dlgBookingRule.MieterViewModel.GetCollection(new MieterManager(_database)
                        .SelectByGebäudeKomplett(gebäudeId).OrderBy(x => x?.Bezeichnung), _wohnungen).Cast<IComboViewModel>().ToList();
                    break;
                case BuchungskontoType.Eigentümer:
                    ret = dlgBookingRule.EigentümerViewModel.GetCollection(new EigentümerManager(_database)
                        .SelectByGebäudeKomplett(gebäudeId).OrderBy(x => x?.Bezeichnung), _wohnungen).Cast<IComboViewModel>().ToList();
                    break;
                default:
                    var list = new UmlagekontenManager(_database).SelectByGebäude(gebäudeId);
                    list.Sort();
                    ret = UmlagekontoViewModel.GetList(list).Cast<IComboViewModel>().ToList();
                    break;
            }
            Logger.IndentLevel--;
            Logger.Log("BuchungsvorschriftViewModel.GetKonten()-finisch");

            return ret;
        }

        /// <summary>
        /// On failure the error goes to OnException and _wohnungen keeps its previous value, which
        /// may still be null.
        /// </summary>
        private void FillWohnungen()
        {
            Logger.Log("BuchungsvorschriftViewModel.FillWohnungen()");
            Logger.IndentLevel++;
            try
            {
                _wohnungen = GetWohnungen();
            }
            catch (Exception e)
            {
                OnException(e);
            }
            Logger.IndentLevel--;
            Logger.Log("BuchungsvorschriftViewModel.FillWohnungen()-finisch");
        }

        private List<Wohnung> GetWohnungen()
        {
            return new WohnungenManager(_database).SelectByGebäude(Main.GebäudeId, false);
        }

    }
}
