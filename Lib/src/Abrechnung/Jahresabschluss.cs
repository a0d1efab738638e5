/*
 * Performs the year-end close for one building's settlement. It builds a list of bookings: reserve
 * carry-overs, account balance carry-overs, open-item claims, and per-tenant and per-owner
 * settlement claims. Each booking is posted through a booking helper, and then the cost accounts
 * are rolled into the new year and the active settlement periods are switched. All database work
 * runs in one transaction, which is committed only when DoWork gets mitSave true and is otherwise
 * rolled back. The building's open items are loaded once in the constructor and reused when claims
 * are built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.DB;
using Lib.Enums;
using Lib.Extensions;
using Lib.Manager;
using Lib.Model;
using Lib.Reports.Einzelabrechnung;
using Lib.Reports.Mieterabrechnung;
using Lib.Tasks;
using Lib.Annotations;
using Slave = Lib.Reports.Einzelabrechnung.Slave;

namespace Lib.Abrechnung
{
    public class Jahresabschluss
    {
        #region Felder

        /// <summary>
        /// Amounts whose absolute value is at or below this threshold produce no claim booking, so
        /// rounding residue such as 0.00004 creates nothing.
        /// </summary>
        private const double _Toleranze = 0.0001;
        [NotNull] private readonly BwAbrechnung _abrechnung;
        /// <summary>
        /// Created anew at the start of each DoWork call and used only there.
        /// </summary>
        private Buchungshelper _buchungshelper;
        /// <summary>
        /// Open items of the building, read once in the constructor and handed to
        /// CreateForderungenNkHk.
        /// </summary>
        [NotNull] private readonly List<OffenePosten> _offenePostens;
        #endregion

        #region Properties
        /// <summary>
        /// Bookings generated by the last DoWork call; null before the first call, and still set
        /// after a rollback without save.
        /// </summary>
        public List<Buchung> Buchungen { get; private set; }
        /// <summary>
        /// Throws instead of returning null when the settlement carries no database.
        /// </summary>
        [NotNull]
        public Database Database => _abrechnung.Database ?? throw new NullReferenceException("_abrechnung.Database");
        #endregion

        #region Konstruktoren
        /// <summary>
        /// Reads the open items through Database, so the settlement must already have a database
        /// and a building.
        /// </summary>
        public Jahresabschluss([NotNull] BwAbrechnung abrechnung)
        {
            _abrechnung = abrechnung;
            var offenePostens = (new OffenepostenManager(this.Database)).SelectByGebäude(_abrechnung.Gebäude.Id);
            _abrechnung = abrechnung;
            _offenePostens = offenePostens;
        }
        #endregion

        #region Methoden
        /// <summary>
        /// Bookings are created and posted before SetNeuesWirtschaftsjahr resets SaldoAktJahr,
        /// because the carry-over amounts are computed from the current-year balances.
        /// </summary>
        public void DoWork(bool mitSave)
        {
            // The helper loads the building's data before the transaction is opened.
            _buchungshelper = GetHelper(_abrechnung.Gebäude.Id);
            try
            {
                Database.BeginTransaction();

                Buchungen = CreateBuchungen();
                foreach (var buchung in Buchungen)
                {
                    _buchungshelper.DoBuchung(buchung);
                }

                var man = new AbrechnungsperiodenManager(Database);
                // Rolls the accounts over in memory only; they are written to the database just in
                // the save branch.
                JahresabschlussHelper.SetNeuesWirtschaftsjahr(_abrechnung.Umlagekonten);
                var perioden = man.SelectByGebäude(_abrechnung.Gebäude.Id, false);
                // The old periods are marked as closed inside the helper and then deactivated
                // below.
                var alteAp = JahresabschlussHelper.GetAlteAbrechnungsperioden(_abrechnung.Gebäude,
                    _abrechnung.PeriodeType, perioden);
                var neueAp = JahresabschlussHelper.GetNeueAbrechnungsperioden(_abrechnung.Gebäude,
                    _abrechnung.PeriodeType, perioden);
                foreach (var ap in alteAp)
                {
                    ap.IstAktiv = false;
                }

                foreach (var ap in neueAp)
                {
                    ap.IstAktiv = true;
                }

                // Without save the database work is undone, but the changes to accounts, periods
                // and Buchungen remain on the in-memory objects.
                if (mitSave)
                {
                    // Posted bookings are saved first, then periods and accounts, all before the
                    // single commit.
                    _buchungshelper.SaveChanges();
                    man.Update(alteAp);
                    man.Update(neueAp);
                    var mgr = new UmlagekontenManager(Database);
                    mgr.Update(_abrechnung.Umlagekonten);
                    Database.Commit();
                }
                else
                {
                    Database.Rollback();
                }
            }
            catch
            {
                // Any failure undoes the transaction and rethrows the original exception
                // unchanged.
                Database.Rollback();
                throw;
            }
        }

        [NotNull]
        private Buchungshelper GetHelper(int gebäudeId)
        {
            var helper = new Buchungshelper(Database);
            helper.LoadData(gebäudeId);
            return helper;
        }

        /// <summary>
        /// Collects the bookings in a fixed order, which DoWork keeps when posting: reserve
        /// carry-overs (skipped for heating-only settlements), account carry-overs, open-item
        /// claims, tenant claims, owner claims.
        /// </summary>
        [NotNull]
        private List<Buchung> CreateBuchungen()
        {
            Logger.Log("Jahresabschluss.CreateBuchungen()");
            Logger.IndentLevel++;
            var buchungen = new List<Buchung>();
            if (_abrechnung.PeriodeType != AbrechnungsperiodeType.Heizkosten)
            {
                var saldo = _abrechnung.RücklagenHelper.CreateSaldoÜbertragungen();
                buchungen.AddRange(saldo);
            }

            buchungen.AddRange(JahresabschlussHelper.CreateSaldenübertragungBuchungen(_abrechnung.Umlagekonten,
                _abrechnung.Periode));
            buchungen.AddRange(JahresabschlussHelper.CreateForderungenNkHk(_abrechnung.Gebäude.Id,
                _abrechnung.Periode, _abrechnung.PeriodeType, _offenePostens));
            buchungen.AddRange(CreateForderungenMieter());
            buchungen.AddRange(CreateForderungenEigentümer());
            Logger.IndentLevel--;
            Logger.Log("Jahresabschluss.CreateBuchungen()-finisch");
            return buchungen;
        }

        [NotNull]
        private List<Buchung> CreateForderungenMieter()
        {
            Logger.Log("Jahresabschluss.CreateForderungenMieter()");
            Logger.IndentLevel++;
            var buchungen = new List<Buchung>();
            foreach (var mieter in _abrechnung.Mieters)
            {
                var buchung = GetForderungMieter(mieter, _abrechnung);
                if (buchung != null)
                {
                    Logger.Log(buchung.GetString());
                    buchungen.Add(buchung);
                }
            }

            Logger.IndentLevel--;
            Logger.Log("Jahresabschluss.CreateForderungenMieter()-finisch");
            return buchungen;
        }

        [NotNull]
        private List<Buchung> CreateForderungenEigentümer()
        {
            Logger.Log("Jahresabschluss.CreateForderungenEigentümer()");
            Logger.IndentLevel++;
            _abrechnung.SonderumlageHelperIni();
            var data = EinzelabrechnungHelper.GetData(_abrechnung, _abrechnung.Eigentümers, SortierungUmlagekonten.Nummer);
            var buchungen = new List<Buchung>();
            foreach (var eigentümer in _abrechnung.Eigentümers)
            {
                // Picks this owner's rows out of the data for all owners; an owner with no rows
                // gets an empty list and thus zero shares.
                var eigData = data.FindAll(x => x.Data.EigentümerId == eigentümer.Id);
                var buchung = GetForderungEigentümer(eigentümer, eigData);
                if (buchung != null)
                {
                    Logger.Log(buchung.GetString());
                    buchungen.Add(buchung);
                }
            }

            Logger.IndentLevel--;
            Logger.Log("Jahresabschluss.CreateForderungenEigentümer()-finisch");
            return buchungen;
        }

        private Buchung GetForderungEigentümer(Eigentümer eigentümer, List<Slave> eigData)
        {
            // A null booking means the amount lies within the tolerance and no claim is made.
            var summe = BerechneForderungEigentümer(eigentümer, eigData);
            var buchung = GetNutzerBuchung(summe);
            if (buchung != null)
            {
                buchung.EigentümerId = eigentümer.Id;
            }

            return buchung;
        }

        /// <summary>
        /// Rows with Gesamtkosten &gt;= 0 count as expenses and negative rows as income; the income
        /// share is negated so that it is stored as a positive number. Both shares are written to
        /// the owner as a side effect. Owners whose tenants are not taken into account get the
        /// negated informational house payment, and the others get the service balance.
        /// </summary>
        private double BerechneForderungEigentümer(Eigentümer eigentümer, List<Slave> eigData)
        {
            var ausgaben = eigData.FindAll(x => x.Data.Gesamtkosten >= 0);
            eigentümer.AnteilGesamtAusgaben = ausgaben.Sum(x => x.Data.SummeVerteilt).Round();
            var einnahmen = eigData.FindAll(x => x.Data.Gesamtkosten < 0);
            eigentümer.AnteilGesamtEinnahmen = -(einnahmen.Sum(x => x.Data.SummeVerteilt).Round());
            if (eigentümer.MieterBerücksichtigen == false)
            {
                return GetHausgeldNachrichtlich(eigentümer);
            }

            return GetServiceInfoSumme(eigentümer, eigData);
        }

        /// <summary>
        /// Example: expense share 1200, tenant share 300, income share 100 and house payments 700
        /// give 1200 - 300 - 100 - 700 = 100, a claim of 100.
        /// </summary>
        private double GetServiceInfoSumme(Eigentümer eigentümer, List<Slave> data)
        {
            var anteilMieter = GetMieterAnteilService(data);
            var bo = eigentümer.AnteilGesamtAusgaben - anteilMieter - eigentümer.AnteilGesamtEinnahmen -
                     eigentümer.Hausgeldzahlungen;
            return bo;
        }

        /// <summary>
        /// Only rows with Typ 10 count. Umlegbar of negative-cost rows is subtracted from that of
        /// non-negative rows, so 250 and 50 give 200.
        /// </summary>
        private static double GetMieterAnteilService(List<Slave> details)
        {
            var dent = details.FindAll(x => x.Typ == 10 && x.Data.Gesamtkosten >= 0);
            double summe1 = dent.Sum(x => x.Data.Umlegbar);
            var kred = details.FindAll(x => x.Typ == 10 && x.Data.Gesamtkosten < 0);
            double summe2 = kred.Sum(x => x.Data.Umlegbar);
            double summe = summe1 - summe2;
            return summe;
        }

        /// <summary>
        /// Returns the negated sum of HausgeldNachrichtlich and the owner's amount from the
        /// special-levy helper, e.g. 500 and 20 give -520, a repayment.
        /// </summary>
        private double GetHausgeldNachrichtlich(Eigentümer eigentümer)
        {
            var sAlt = _abrechnung.SonderumlagenHelper.GetHausgeld(eigentümer.Id, false);
            return -(eigentümer.HausgeldNachrichtlich + sAlt.Betrag);
        }

        /// <summary>
        /// A tenant gets no booking only when exactly one owner of the same flat overlaps the
        /// tenant's period and that owner does not take tenants into account. With zero or several
        /// such owners the tenant is settled. The claim is the negated, rounded back-payment.
        /// </summary>
        private Buchung GetForderungMieter([NotNull] Mieter mieter, [NotNull] BwAbrechnung abrechnung)
        {
            var eigs = _abrechnung.Eigentümers.FindAll(x => x != null)
                .FindAll(x => x.WohnungId == mieter.WohnungId && x.Periode.HatGemeinsameTage(mieter.Periode));

            if (eigs.Count == 1 && eigs[0].MieterBerücksichtigen == false)
            {
                return null;
            }

            var forderung = -MieterabrHelper
                .GetNachzahlung(mieter, abrechnung)
                .Round();
            var buchung = GetNutzerBuchung(forderung);
            if (buchung != null)
            {
                buchung.MieterId = mieter.Id;
            }

            return buchung;
        }

        /// <summary>
        /// Returns null within the tolerance, otherwise a claim dated the day after the period end.
        /// A positive sum is labelled as a back-payment claim and a negative one as a repayment, so
        /// -35.4 gives Betrag -35.4 and the repayment text.
        /// </summary>
        private Buchung GetNutzerBuchung(double summe)
        {
            Buchung buchung = null;
            if (Math.Abs(summe) > _Toleranze)
            {
                buchung = new Buchung
                {
                    GebäudeId = _abrechnung.Gebäude.Id,
                    Beleg = "SALDO",
                    Betrag = summe.Round(),
                    IstForderung = true,
                    Buchungstyp = Buchungstyp.Sonderbuchung,
                    Einnahmeart = EinnahmeArt.Zahlung,
                    Buchungsdatum = _abrechnung.Periode.Bis.AddDays(1),
                    Erfassungsdatum = DateTime.Today,
                    Buchungstext = summe < 0 ? "Rückzahlung lt. Abrechnung" : "Nachzahlungsforderung lt. Abrechnung",
                    BankkontoId = null,
                    Menge = 0
                };
            }

            return buchung;
        }
        #endregion
    }
}
