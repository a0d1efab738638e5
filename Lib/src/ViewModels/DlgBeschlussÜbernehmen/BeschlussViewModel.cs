/*
 * Loads a building's Wirtschaftsplan data and turns it into rows that assign each Umlagekonto to a
 * Rücklage account of that building, for a dialog that takes these values over. The constructor
 * reads the rounding options and then picks the building given by gebäudeId. Each change of
 * Gebäude runs GebäudeChanged, which reloads the Rücklage accounts, runs the plan calculation and
 * rebuilds Zuordnungen, raising CursorIsBusy before the work and CursorNormal after it. Info and
 * question messages from the calculation are passed on through AbrechnungInfoMessage and
 * AbrechnungFrageMessage. The first building is selected inside the constructor, so that
 * calculation runs before any handler can be attached to these events. Callers check DataOk before
 * calling GetBeschlusswerte, which does not check anything itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lib.Abrechnung;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Manager;
using Lib.Optionen;
using Lib.Reports.Einzelwirtschaftsplan;

namespace Lib.ViewModels.DlgBeschlussÜbernehmen
{
    public class BeschlussViewModel : BaseViewModel
    {
        private readonly Database _database;
        /// <summary>
        /// Plan data of the selected building. It is null until a calculation succeeds, and it is
        /// set back to null at the start of every building change; DataOk rejects the null state.
        /// </summary>
        private List<Master>? _abrechnungsdaten;
        /// <summary>
        /// The rounding settings are copied from the configuration once, in the constructor. The
        /// plan calculation and the rounding label both use them.
        /// </summary>
        private Rundungstyp _rundungstyp;
        private int _rundungszahl;
        private ObservableCollection<GebäudeViewModel>? _gebäuden;
        private GebäudeViewModel? _gebäude;
        private ObservableCollection<GebäudekontoViewModel>? _rücklagekonten;
        [NotNull] private ObservableCollection<BeschlussZuordnung> _zuordnungen;
        private DateTime _gültigAb;

        public event EventHandler<InfomessageEventArgs>? AbrechnungInfoMessage;
        public event EventHandler<FrageEventArgs>? AbrechnungFrageMessage;
        public event EventHandler<EventArgs>? CursorIsBusy;
        public event EventHandler<EventArgs>? CursorNormal;
        public BeschlussViewModel(Database database, int gebäudeId)
        {
            _database = database;
            _zuordnungen= new ObservableCollection<BeschlussZuordnung>();
            Rücklagekonten = new ObservableCollection<GebäudekontoViewModel>();
            GültigAb = DateTime.Today;

            // Must run before SetGebäuden, because selecting a building already computes the plan
            // with the rounding fields.
            OptionenLaden();
            SetGebäuden(gebäudeId);
        }

        private void OptionenLaden()
        {
            var c = Global.Konfig;
            _rundungstyp = c.WirtschaftsplanRundungstyp;
            _rundungszahl = (int) c.WirtschaftsplanRundungszahl;
        }
        public ObservableCollection<GebäudeViewModel>? Gebäuden
        {
            get { return _gebäuden; }
            set
            {
                if (Equals(value, _gebäuden)) return;
                _gebäuden = value;
                OnPropertyChanged(nameof(Gebäuden));
            }
        }
        public GebäudeViewModel? Gebäude
        {
            get { return _gebäude; }
            set
            {
                // Picking the same building again does not recompute anything.
                if (Equals(value, _gebäude)) return;
                _gebäude = value;
                // The new building is announced before loading, so the view shows it even if
                // loading fails below.
                OnPropertyChanged(nameof(Gebäude));
                try
                {
                    CursorIsBusy?.Invoke(this, EventArgs.Empty);
                    GebäudeChanged();
                }
                catch (Exception ex)
                {
                    // Errors from loading do not leave the setter. An example is the missing
                    // Rücklage account thrown at the end of GebäudeChanged; it is passed to
                    // OnException, and the collections keep what was assigned before the throw.
                    OnException(ex);
                }
                finally
                {
                    // Runs on success and on failure, so every busy signal is followed by a normal
                    // one.
                    CursorNormal?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        public DateTime GültigAb
        {
            get { return _gültigAb; }
            set
            {
                if (value.Equals(_gültigAb)) return;
                _gültigAb = value;
                OnPropertyChanged(nameof(GültigAb));
            }
        }

        [NotNull]
        public ObservableCollection<BeschlussZuordnung> Zuordnungen
        {
            get { return _zuordnungen; }
            set
            {
                if (Equals(value, _zuordnungen)) return;
                _zuordnungen = value;
                OnPropertyChanged(nameof(Zuordnungen));
            }
        }
        public ObservableCollection<GebäudekontoViewModel>? Rücklagekonten
        {
            get { return _rücklagekonten; }
            set
            {
                if (Equals(value, _rücklagekonten)) return;
                _rücklagekonten = value;
                OnPropertyChanged(nameof(Rücklagekonten));
            }
        }
        public Database Database => _database;

        /// <summary>
        /// Returns true or throws an ApplicationException whose message is meant for the user. It
        /// never returns false. The checks run in order: building, then every assignment, then plan
        /// data.
        /// </summary>
        public bool DataOk()
        {
            if (Gebäude == null)
                throw new ApplicationException("Wählten Sie bitte ein Gebäude aus");
            if (Zuordnungen.Count > 0)
            {
                // A GebäudekontoId of 0 counts as unassigned, and null rows are skipped. For
                // example, a building with two Rücklage accounts whose rows were not given an
                // account is rejected here.
                if (Zuordnungen.ToList().Exists(x => x != null && x.GebäudekontoId == 0))
                    throw new ApplicationException("Wählen Sie bitte zu jedem Umlagekonto ein Rücklagekonto aus!");
            }

            if (_abrechnungsdaten == null)
                throw new ApplicationException("Es gibt keine Daten für die Übernahme!");

            return true;
        }

        [NotNull]
        public List<BeschlusswertVorschau> GetBeschlusswerte()
        {
            // Passes a snapshot of the current assignments; later edits to Zuordnungen do not
            // reach this helper.
            var x = new BeschlusswertVorschauHelper(_database, _gültigAb, Zuordnungen.ToList(),_abrechnungsdaten);
            var list = x.GetList();
            return list;
        }


        public string GetBezeichnungFürRundung()
        {
            // These options only serve to build the rounding label. NurGesamt is set here but not
            // in the options used for the calculation.
            var optionen = new WirtschaftpsplanOptionen() {NurGesamt = true,Rundungstyp = _rundungstyp,Rundungszahl = _rundungszahl};
            return Einzelwirtschaftshelper.GetBezeichnungGerundetFürWindow(optionen);
        }

        private void SetGebäuden(int gebäudeId)
        {
            var man=new GebäudenManager(_database);
            var gebäude= man.SelectSortiertAktive();
            Gebäuden = new ObservableCollection<GebäudeViewModel>(GebäudeViewModel.GetList(gebäude)) ;
            // If no active building has this id, FirstOrDefault yields null. That equals the
            // initial null, so the setter returns early, GebäudeChanged never runs, and the
            // collections stay empty.
            Gebäude = Gebäuden.FirstOrDefault(x=>x!=null && x.Id == gebäudeId);
        }

        /// <summary>
        /// Both collections and the plan data are cleared first so that nothing from the previous
        /// building stays if loading fails below.
        /// </summary>
        private void GebäudeChanged()
        {
            Rücklagekonten = new ObservableCollection<GebäudekontoViewModel>();
            Zuordnungen = new ObservableCollection<BeschlussZuordnung>();
            _abrechnungsdaten = null;
            if (Gebäude != null)
            {
                var man=new GebäudekontenManager(_database);
                var konten = man.SelectByGebäude(Gebäude.Id, GebäudekontoTyp.Rücklage, false);
                Rücklagekonten =
                    new ObservableCollection<GebäudekontoViewModel>(GebäudekontoViewModel.GetList(konten));
                // Throws when the calculation fails. In that case the Rücklage accounts are
                // already loaded, but _abrechnungsdaten stays null and Zuordnungen stays empty.
                _abrechnungsdaten = GetAbrechnungsdaten(Gebäude.Id);
                var zu = BeschlusswerteHelper.GetZuordnungen(_abrechnungsdaten);
                // With exactly one Rücklage account, every row is assigned to it automatically.
                // With none, or with several, the rows keep the values GetZuordnungen gave them.
                if (konten.Count == 1)
                {
                    if (konten[0] != null)
                    {
                        foreach (var beschlussZuordnung in zu)
                        {
                            beschlussZuordnung.GebäudekontoId = konten[0].Id;
                        }
                    }
                }
                Zuordnungen = new ObservableCollection<BeschlussZuordnung>(zu);
                // The rows are published before this throw, so the view still lists them. The
                // exception is caught by the Gebäude setter.
                if (Zuordnungen.Count > 0 && Rücklagekonten.Count == 0)
                    throw new ApplicationException($"Die Rücklagen können nicht übernommen werden, weil dem Gebäude '{Gebäude.Original.BezeichnungMitNummer}' kein Rücklagenkonto zugeordnet ist!");
            }
        }

        [NotNull]
        private List<Master> GetAbrechnungsdaten(int gebäudeId)
        {
            var opt=new Abrechnungsoptionen(gebäudeId,true, null, false, false);
            var abr = new Wirtschaftsplan(_database,opt);
            // Subscribed before DoWork so that messages raised during the run are forwarded.
            abr.FrageMessage += Abr_FrageMessage;
            abr.InfoMessage += Abr_InfoMessage;
            // Only a successful run produces data; a false result turns into an exception.
            if (abr.DoWork())
            {
                var opt2 = new WirtschaftpsplanOptionen()
                    {Rundungstyp = _rundungstyp, Rundungszahl = _rundungszahl};
                var task = new EinzelwirtschaftsplanTask();
                var daten = task.GetData(abr,opt2);
                return daten;
            }

            throw new ApplicationException("In der Abrechnung ist ein Fehler aufgetreten!");
        }

        private void Abr_InfoMessage(object sender, InfomessageEventArgs e)
        {
            // Forwards with the calculation's own sender, not this view model.
            AbrechnungInfoMessage?.Invoke(sender, e);
        }

        private void Abr_FrageMessage(object sender, FrageEventArgs e)
        {
            AbrechnungFrageMessage?.Invoke(sender, e);
        }
    }
}
