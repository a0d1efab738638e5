/*
 * Builds the data for the 'Ausweis Haushaltsnahe Dienstleistungen' report: each selected tenant
 * not liable to Umsatzsteuer gets distributed cost items, and these are grouped into one Master
 * per tenant. GetData opens a database, builds the list through GetData_ and stores it with
 * SaveData, and GetTestData reads that stored list back. Inside GetData_, GetRelevanteMieter picks
 * the tenants, then GetSlaves calls GetItems to distribute every booking before any Master is
 * built. The items are then joined to bookings and accounts. Tenants without items get no Master.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Abrechnung;
using Lib.DB;
using Lib.Manager;
using Lib.Model;

namespace Lib.Reports.AusweisHnd
{
    public class AusweisHndTask : BaseAbrechnungTask
    {
        /// <summary>
        /// The storage name this task hands to the base class; GetTestData reads back what GetData
        /// stored with SaveData.
        /// </summary>
        protected override string GetFileName() => "AusweisHnd.bin";

        public List<Master> GetData(DruckOptionen druckOptionen, HndAbrechnung abr)
        {
            List<Master> masters;
            using (var db = DatabaseFactory.CreateDatabase())
            {
                db.Open();
                masters = GetData_(db, druckOptionen, abr);
                // The list is stored while the database is still open, so GetTestData can later
                // return it without querying again.
                SaveData(masters);
            }
            return masters;
        }

        public List<Master> GetTestData()
        {
            var daten = (List<Master>) ReadData();
            // A null result means nothing has been stored yet; a stored object of another type
            // makes the cast throw instead.
            if (daten == null)
                throw new ApplicationException("Bitte erst einmal den Report Ausweis Haushaltsnahe Dienstleistungen ausführen!");
            return daten;
        }

        public List<Master> GetData_(Database db, DruckOptionen druckOptionen, HndAbrechnung abrechnung)
        {
            // Payment types are loaded once and looked up per tenant by ZahlungsartId when each
            // MieterRep is built.
            var zahlungsarten = new ZahlungsartenManager(Global.Database).Select();

            var mieters = GetRelevanteMieter(abrechnung, druckOptionen.WohnungIdList);
            // The loop below runs over this result, while the items are built from the filtered
            // mieters. A tenant from here only gets a Master if some item carries its Id as
            // PersonId.
            var mietersGemeinschaft = new MieterManager(db).GetGemeinschaftMieters(mieters);
            List<Lib.Model.Wohnung> wohnungs = abrechnung.Wohnungen;
            List<Slave> slaves = GetSlaves(abrechnung: abrechnung, mieters: mieters);

            Lib.Model.Gebäude gebäude = abrechnung.Gebäude;
            var verwalter = new VerwalterManager(db).SelectById();
            var objekttyps = new ObjekttypManager(db).Select();
            // The total area covers all apartments of the statement for the period, not only the
            // selected ones, and is handed to every Gebäude.
            var gesamtWohnflaeche = abrechnung.Wohnungen.Sum(x => x.GetFläche(abrechnung.Periode));
            var masters = new List<Master>();
            foreach (var mieter in mietersGemeinschaft)
            {
                // Items sort by HndType, then the booking's account number, booking date and
                // booking Id, then the item's account number descending. Null keys sort first.
                var slaveList = slaves.FindAll(x => x?.HndAbrechnung?.PersonId == mieter.Id)
                    .OrderBy(x => x.Buchung?.HndType)
                    .ThenBy(x => x.UmlagekontoBuchung?.Nummer)
                    .ThenBy(x => x.Buchung?.Buchungsdatum)
                    .ThenBy(x => x.Buchung?.Id)
                    .ThenByDescending(x => x.Umlagekonto?.Nummer).ToList();

                // Tenants with no matching items produce no Master.
                if (slaveList.Count > 0)
                {
                    var user = wohnungs.Find(x => x != null && x.Id == mieter.WohnungId);

                    var master = new Master
                    {
                        MieterId = mieter.Id,
                        Von = abrechnung.Periode.Von,
                        Bis = abrechnung.Periode.Bis,
                        Abrechnungsperiode = (int?) abrechnung.PeriodeType,
                        AppName = druckOptionen.AppName,
                        ReportTyp = druckOptionen.AusweistypHnd,
                        WwFaktor = druckOptionen.WwFaktor,
                        Mieter = new MieterRep(mieter, ZahlungsartenManager.GetZahlungsart(zahlungsarten, mieter.ZahlungsartId)),
                        Wohnung = new Wohnung(user, abrechnung.Periode)
                        {
                            Objekttyp = GetObjekttypBezeichnung(user, objekttyps)
                        },
                        Gebäude = new Gebäude(gebäude, gesamtWohnflaeche),
                        Verwalter = new Verwalter(verwalter, new Lib.Model.Bankkonto()),
                        Slave = slaveList,
                    };

                    masters.Add(master);
                }
            }

            // The final order is by apartment number, then by tenant surname.
            return masters.OrderBy(x => x.Wohnung?.Nummer).ThenBy(x => x.Mieter?.Nachname).ToList();
        }

        /// <summary>
        /// Keeps non-null tenants whose apartment is in the print selection and whose Umsatzsteuer
        /// flag is false.
        /// </summary>
        private List<Mieter> GetRelevanteMieter(HndAbrechnung abrechnung, List<int> wohnungIdList) =>
            abrechnung.Mieters.Where(x =>
                        x != null
                        && wohnungIdList.Contains(x.WohnungId)
                        && !x.Umsatzsteuer
                    ).ToList();

        /// <summary>
        /// Returns the matching type's Bezeichnung, or the fixed text "&lt;kein Typ&gt;" when no
        /// type has the apartment's ObjekttypId.
        /// </summary>
        private string GetObjekttypBezeichnung(Lib.Model.Wohnung wohnung, List<Objekttyp> objekttyps)
        {
            var objekttyp = objekttyps.Find(x => x != null && x.Id == wohnung.ObjekttypId);
            if (objekttyp != null)
                return objekttyp.Bezeichnung;
            return "<kein Typ>";
        }

        private List<Slave> GetSlaves(HndAbrechnung abrechnung, List<Mieter> mieters)
        {
            // Only accounts with a current-year balance of at least half a cent in magnitude are
            // distributed. For example, 0.004 is skipped and -0.01 is kept. The joins below use
            // the full list.
            var umlagekonten = abrechnung.Umlagekonten.FindAll(x => x != null && Math.Abs(x.SaldoAktJahr) >= 0.005);
            var buchungen = abrechnung.Buchungen;
            var items = GetItems(abrechnung, umlagekonten, mieters);
            var umlagekontenDetail = abrechnung.Umlagekonten;

            // These are inner joins, so an item is dropped when its account, its booking or the
            // booking's own account has no match by Id. The booking's account can differ from the
            // item's account, which is why both are carried.
            var slaves = (from hndAbrechnung in items
                          join umlagekonto in umlagekontenDetail on hndAbrechnung.UmlagekontoId equals umlagekonto.Id
                          join buchung in buchungen on hndAbrechnung.BuchungId equals buchung.Id
                          join umlagekontoBuchung in umlagekontenDetail on buchung.UmlagekontoId equals umlagekontoBuchung.Id
                          select new Slave
                          {
                              HndAbrechnung = hndAbrechnung,
                              Buchung = new Buchung(buchung),
                              Umlagekonto = new Umlagekonto(umlagekonto),
                              UmlagekontoBuchung = new Umlagekonto(umlagekontoBuchung),
                          }).ToList();

            return slaves;
        }

        private List<HndItem> GetItems(HndAbrechnung abrechnung, List<Lib.Model.Umlagekonto> umlagekonten, List<Mieter> mieters)
        {
            var items = new List<HndItem>();
            // One item is made per tenant, account and booking of that account. For example, 2
            // tenants and 3 accounts with 4 bookings each give 24 items.
            foreach (var mieter in mieters.Where(x => x != null))
            {
                foreach (var umlagekonto in umlagekonten.Where(x => x != null))
                {
                    // A missing booking list or cost distributor aborts the whole report instead
                    // of being skipped.
                    if (umlagekonto.Buchungen == null)
                        throw new NullReferenceException(nameof(umlagekonto.Buchungen));
                    foreach (var buchung in umlagekonto.Buchungen)
                    {
                        if (abrechnung.KostenVerteiler == null)
                            throw new NullReferenceException(nameof(abrechnung.KostenVerteiler));
                        var anteilKosten = abrechnung.KostenVerteiler.GetAnteilKosten(mieter.WohnungId, mieter.Periode, umlagekonto.Id, buchung.Id);
                        // The check is for an exact zero sum on the first key. Without it, the
                        // shares for that booking could not be computed, so the report stops with
                        // a message naming the booking.
                        if (anteilKosten.K1.AnteileSummeSchlüssel.Equals(0.0))
                            throw new ApplicationException($"Die Buchung {buchung.Buchungstext} kann nicht korrekt umgelegt werden. Sie haben für den ersten Umlageschlüssel keine Verbräuche angegeben.\n\nDie Auswertung wird abgebrochen!");
                        // GesamtBetrag falls back to 0.0 when the booking has no HndValue, and
                        // Gesamt is set to 0.0 for every item.
                        var item = new HndItem
                        {
                            Von = abrechnung.Periode.Von,
                            Bis = abrechnung.Periode.Bis,
                            Abrechnungsperiode = (int?)abrechnung.PeriodeType,
                            PersonId = mieter.Id,
                            BuchungId = buchung.Id,
                            Ergebnis1 = anteilKosten.K1.BetragVerteilt,
                            Ergebnis2 = anteilKosten.K2.BetragVerteilt,
                            GesamtBetrag = buchung.HndValue ?? 0.0,
                            Gesamt = 0.0,
                            Schlüsselanteil1 = anteilKosten.K1.GetAnteile(abrechnung.Periode),
                            Schlüsselsumme1 = anteilKosten.K1.GetAnteileSummeSchlüssel(abrechnung.Periode),
                            Schlüsselanteil2 = anteilKosten.K2.GetAnteile(abrechnung.Periode),
                            Schlüsselsumme2 = anteilKosten.K2.GetAnteileSummeSchlüssel(abrechnung.Periode),
                            Gesamt1 = anteilKosten.K1.BetragZuVerteilen,
                            Gesamt2 = anteilKosten.K2.BetragZuVerteilen,
                            UmlagekontoId = umlagekonto.Id
                        };
                        items.Add(item);
                        Logger.Log($"Hinzugefügt:(Mid={item.PersonId}, Bid={item.BuchungId}, Uid={item.UmlagekontoId}, e1={item.Ergebnis1}, e2={item.Ergebnis2}, ges={item.GesamtBetrag})");
                    }
                }
            }
            // The log is written once after all loops; it is not reached when an exception ends
            // the loops early.
            Logger.WriteLogs();
            return items;
        }
    }
}
