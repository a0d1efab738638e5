/*
 * Works out rent increases per apartment as of one effective date and can save them as new rent
 * cost entries. The constructor loads everything up front: apartments chosen by apartment, owner,
 * building or none, the buildings, tenants whose tenancy covers the date, rent entries up to that
 * date (newest first) and system settings. Calculate must run before GetErhöhungen or
 * DoMieterhöhung, since both throw while Data is null. For each apartment, Calculate takes the
 * newest rent as the old rent and computes a capped maximum and a new rent by the chosen type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using Lib.ViewModels.frmAdresse;

namespace Lib.Tasks
{
    /// <summary>Führt Mieterhöhungsberechnungen durch.</summary>
    public class MieterhöhungHelper
    {
        [NotNull]
        private readonly Database _database;
        /// <summary>
        /// Effective date of the increase: tenants and rent entries are filtered against it, and it
        /// becomes GültigAb of every new entry.
        /// </summary>
        private readonly DateTime _datumAb;
        /// <summary>
        /// Holds the single requested building when a building id is given, otherwise every
        /// building, so each apartment's building can be looked up.
        /// </summary>
        [NotNull]
        private readonly List<Gebäude> _gebäuden;
        private readonly int? _wohnungId;
        private readonly int? _eigentümerId;
        private readonly int? _gebäudeId;

        public MieterhöhungHelper(int? gebäudeId, int? wohnungId, int? eigentümerId, DateTime datumAb)
        {
            _database = Global.Database ?? throw new NullReferenceException("Global.Database");
            _gebäudeId = gebäudeId;
            _wohnungId = wohnungId;
            _eigentümerId = eigentümerId;
            _datumAb = datumAb;
            // Apartments are loaded first because GetWohnungskosten keeps only entries of these
            // apartments, and the owner branch of GetWohnungen already needs _datumAb.
            Wohnungen = GetWohnungen();
            MieterManager manager = new MieterManager(_database);
            GebäudenManager gebäudenManager = new GebäudenManager(_database);
            _gebäuden = _gebäudeId.HasValue ? 
                new List<Gebäude> {gebäudenManager.Select(_gebäudeId.Value, false)} : 
                gebäudenManager.Select();
            
            List<Mieter> mieters = _gebäudeId == null ? manager.Select() : manager.SelectByGebäude(_gebäudeId.Value);
            // Keeps only tenants active on the effective date, i.e. with Von <= _datumAb <= Bis;
            // later lookups rely on this.
            Mieters = mieters.FindAll(x => x != null && x.Von <= _datumAb && x.Bis >= _datumAb);
            Wohnungskosten = GetWohnungskosten();
            Systemdata = new SystemdataManager(_database).SelectById(null);
        }

        [NotNull]
        public List<Wohnung> Wohnungen { get;}
        [NotNull]
        public List<Mieter> Mieters { get; }
        [NotNull]
        public List<Wohnungskosten> Wohnungskosten { get; }
        [NotNull]
        public Systemdata Systemdata { get; }

        /// <summary>Die Liste der berechneten Erhöhungen.</summary>
        public List<MieterhöhungViewModel> Data { get; private set; }

        /// <summary>Die Liste der berechneten Erhöhungen für das Speichern.</summary>
        public List<Mieterhöhung> GetErhöhungen(DateTime zustimmungsfrist, string erhöhungstext)
        {
            List<Mieterhöhung> list = new List<Mieterhöhung>();
            // Data is only filled by Calculate, so this method needs Calculate to have run first.
            if (Data == null)
            {
                throw new NullReferenceException("Data");
            }

            foreach (MieterhöhungViewModel model in Data.Where(x => x != null))
            {
                Mieterhöhung el = new Mieterhöhung
                {
                    MieteAlt = model.MieteAlt,
                    MieteNeu = model.MieteNeu,
                    Erhöhungsdatum = _datumAb,
                    Zustimmungsdatum = zustimmungsfrist,
                    Text = erhöhungstext,
                };
                // The first active tenant of the apartment is used; with no active tenant,
                // MieterId keeps its default.
                Mieter mieter = Mieters.Find(x => x != null && x.WohnungId == model.Original.Id);
                if (mieter != null)
                {
                    el.MieterId = mieter.Id;
                }

                list.Add(el);
            }

            return list;
        }

        /// <summary>Erzeugt die Erhöhungsberechnungen</summary>
        /// <param name="typ">Der Erhöhungstyp (Maximal, UmProzent, AufMietspiegel</param>
        /// <param name="value">Prozent bzw Geäderter Meterpreis (nicht bei Maximal).</param>
        public void Calculate(Mieterhöhungstyp typ, double value)
        {
            // Data is rebuilt on every call, so results from an earlier type or value are
            // replaced.
            Data = new List<MieterhöhungViewModel>();
            foreach (Wohnung wohnung in Wohnungen)
            {
                // Apartments whose GetErhöhung yields null, i.e. those without a current rent, get
                // no row.
                if ((GetErhöhung(wohnung, typ, value) != null))
                {
                    Data.Add(GetErhöhung(wohnung, typ, value));
                }
            }
            Data.Sort();
        }

        /// <summary>Führt die Mieterhöung aus (Wohnungskosten erstellen).</summary>
        public bool DoMieterhöhung()
        {
            // Writes one new rent entry per row in Data; the result is true in every case,
            // including when there is nothing to write.
            List<Wohnungskosten> list = GetNeueWohnungskosten();
            if (list.Count > 0)
            {
                new WohnungskostenManager(_database).Update(list);
            }

            return true;
        }

        [NotNull]
        private List<Wohnungskosten> GetNeueWohnungskosten()
        {
            List<Wohnungskosten> list = new List<Wohnungskosten>();
            if (Data == null)
            {
                throw new NullReferenceException("Data");
            }

            foreach (MieterhöhungViewModel model in Data)
            {
                // Each entry is a rent (Miete) entry with the new amount, starting on the
                // effective date.
                Wohnungskosten wohnungskosten = new Wohnungskosten
                {
                    Betrag = model.MieteNeu,
                    GültigAb = _datumAb,
                    WohnungId = model.Original.Id,
                    Typ = EinnahmeArt.Miete,
                };
                list.Add(wohnungskosten);
            }

            return list;
        }

        private MieterhöhungViewModel GetErhöhung([NotNull] Wohnung wohnung, Mieterhöhungstyp typ, double wert)
        {
            double aktMiete = GetAlteMiete(wohnung.Id);
            // An apartment with no rent entry up to the effective date has an old rent of 0 and is
            // skipped.
            if (!aktMiete.Equals(0d))
            {
                Gebäude geb = _gebäuden.Find(x => x != null && x.Id == wohnung.GebäudeId);
                if (geb == null)
                {
                    throw new NullReferenceException("geb");
                }

                // Both values are rounded to cents; the maximum is rounded before GetNeu gets it,
                // so the Maximal type returns that rounded value.
                double maxMiete = Math.Round(GetMaxMiete(wohnung, aktMiete), 2);
                double neu = Math.Round(GetNeu(wohnung, typ, wert, aktMiete, maxMiete), 2);
                
                return new MieterhöhungViewModel(geb,wohnung, aktMiete, neu, maxMiete);
            }

            return null;
        }

        private double GetNeu([NotNull] Wohnung wohnung, Mieterhöhungstyp typ, double value, double aktMiete, double maxMiete)
        {
            double flaeche = wohnung.GetFlächeAktuell();
            
            // Example for an apartment of 70 m² at 500 rent: AufQmPreis with 8 gives 560, and
            // Maximal returns the precomputed cap.
            switch (typ)
            {
                case Mieterhöhungstyp.AufGesamtPreis:
                    return value;
                case Mieterhöhungstyp.AufMietspiegel:
                    return wohnung.MeterPreis * flaeche;
                case Mieterhöhungstyp.AufQmPreis:
                    return value * flaeche;
                case Mieterhöhungstyp.UmProzent:
                    // Example: 500 rent raised by 3 percent gives 500 * 103 / 100 = 515.
                    return aktMiete * (100 + value) / 100;
                case Mieterhöhungstyp.UmQmPreis:
                    // Adds value to the current price per m²: 500 rent on 70 m² plus 0.5 gives
                    // (0.5 + 7.142857) * 70 = 535.
                    return (value + aktMiete / flaeche) * flaeche;
                case Mieterhöhungstyp.Maximal:
                    return maxMiete;
                default:
                    throw new ApplicationException($"Der Typ={typ} ist nicht vorgesehen!");
            }
        }

        private double GetMaxMiete([NotNull] Wohnung wohnung, double alteMiete)
        {
            // The maximum stays at the old rent when no tenant moved in before the effective date
            // or when a rent entry already started within the last year.
            double maxMiete = alteMiete;
            if (!IstDieErsteMiete(wohnung.Id) && !IstDieZweiteMieterhöhungInEinemJahr(wohnung.Id))
            {
                double basiskosten = GetBasisKosten(wohnung.Id, alteMiete);
                // Example: base 500 and MhgProzent 20 give 500 + 100 = 600.
                maxMiete = basiskosten + (basiskosten * Systemdata.MhgProzent / 100);
            }

            double mietspiegel = wohnung.MeterPreis * wohnung.GetFlächeAktuell();
            // With a rent index value (MeterPreis * area), the maximum is capped by it, e.g.
            // min(600, 8 * 70 = 560) = 560; a zero index means no cap.
            if (!mietspiegel.Equals(0d))
            {
                maxMiete = Math.Min(maxMiete, mietspiegel);
            }

            return maxMiete;
        }

        private double GetBasisKosten(int wohnungId, double alteMiete)
        {
            // Goes back MhgZeitraum years from the effective date; since the list is sorted newest
            // first, Find returns the rent valid at that point, otherwise the old rent is the
            // base.
            DateTime datumVorMhg = _datumAb.AddYears(-Systemdata.MhgZeitraum);
            Wohnungskosten wk = Wohnungskosten.Find(x => x != null && x.WohnungId == wohnungId && x.GültigAb <= datumVorMhg);

            return wk?.Betrag ?? alteMiete;
        }

        private bool IstDieErsteMiete(int wohnungId)
        {
            // Mieters only holds tenants active on the effective date, so this is true when none
            // of them started strictly before it, e.g. a tenancy starting on that very date.
            Mieter mieter = Mieters.Find(x => x != null && x.WohnungId == wohnungId && x.Von < _datumAb);
            
            return mieter == null;
        }

        private bool IstDieZweiteMieterhöhungInEinemJahr(int wohnungId)
        {
            // The list only contains entries up to the effective date, so this checks for an entry
            // in the year ending on that date, and this includes the entry that set the current
            // rent.
            bool result = Wohnungskosten.Exists(x => x != null && x.WohnungId == wohnungId && 
                                                     x.GültigAb >= _datumAb.AddYears(-1));
            
            return result;
        }

        public bool KostenExistieren()
        {
            // True when any loaded rent entry already starts exactly on the effective date.
            return Wohnungskosten.Exists(x => x != null && x.GültigAb == _datumAb);
        }

        private double GetAlteMiete(int wohnungId)
        {
            double result = 0d;
            // The list is ordered newest first, so this is the rent valid on the effective date.
            Wohnungskosten wk = Wohnungskosten.Find(x => x != null && x.WohnungId == wohnungId);
            if (wk != null)
            {
                result = wk.Betrag;
            }

            return result;
        }

        [NotNull]
        private List<Wohnungskosten> GetWohnungskosten()
        {
            List<Wohnungskosten> result = new List<Wohnungskosten>();
            WohnungskostenManager manager = new WohnungskostenManager(_database);
            List<Wohnungskosten> wk = _gebäudeId == null ? manager.Select() : manager.SelectByGebäude(_gebäudeId.Value);
            // Keeps only rent (Miete) entries that start on or before the effective date.
            wk = wk.FindAll(x => x != null && x.GültigAb <= _datumAb && x.Typ == EinnahmeArt.Miete);
            foreach (Wohnung wohn in Wohnungen)
            {
                result.AddRange(wk.FindAll(x => x != null && x.WohnungId == wohn.Id));
            }

            // Newest first: every Find on this list in this class relies on this order.
            result = result.OrderByDescending(x => x?.GültigAb).ToList();

            return result;
        }

        [NotNull]
        private List<Wohnung> GetWohnungen()
        {
            List<Wohnung> result = new List<Wohnung>();
            WohnungenManager wm = new WohnungenManager(_database);
            // Filters are checked in order apartment, owner, building; without any, all apartments
            // are loaded.
            if (_wohnungId.HasValue)
            {
                result = wm.SelectByIdList(new List<int> { _wohnungId.Value }, true);
            }
            else if (_eigentümerId.HasValue)
            {
                EigentümerManager em = new EigentümerManager(_database);
                Eigentümer eig = em.Select(_eigentümerId.Value, false);
                if (eig == null)
                {
                    throw new NullReferenceException("eig");
                }

                // An owner without a bank account gets an empty list.
                if (eig.BankkontoId != null)
                {
                    result = GetWohnungenDesEigentümers(_database, eig.BankkontoId.Value, eig.WohnungId, _datumAb);
                }
            }
            else if (_gebäudeId.HasValue)
            {
                result = wm.SelectByGebäude(_gebäudeId.Value, true);
            }
            else
            {
                result = wm.SelectMitWohnungszahlen();
            }

            result.Sort();

            return result;
        }

        public static List<Wohnung> GetWohnungenDesEigentümers(Database database, int bankkontoId, int wohnungId, DateTime datum)
        {
            // The search is limited to the building of the owner's own apartment.
            int gebäudeId = new WohnungenManager(database).Select(wohnungId, false).GebäudeId;

            List<Wohnung> result = new List<Wohnung>();
            AdressenManager am = new AdressenManager(database);
            Adresse adresse = am.SelectByBankkonto(bankkontoId);
			if (adresse != null)
			{
				AdressHelper helper = new AdressHelper(database);
				Parameters.MieterUndEigentümer liste = helper.GetMieterUndEigentümer(adresse.Id, datum);
				// Owner records of the address found through the bank account, on the given date
				// and in that building; each is mapped to its apartment.
				Eigentümer[] eigentümer = liste.Eigentümers.FindAll(x => x != null && x.Wohnung.GebäudeId == gebäudeId).ToArray();
				List<Wohnung> wohnungen = new WohnungenManager(database).SelectByGebäude(gebäudeId, true);
				foreach (Eigentümer eig in eigentümer)
				{
					result.Add(wohnungen.Find(x => x != null && x.Id == eig.WohnungId));
				}
			}

            return result;
        }
    }
}
