/*
 * Produces per-owner statements from a HndAbrechnung. GetData computes the statements with an open
 * database and stores them with SaveData. GetTestData reads that stored result back, so it needs
 * at least one earlier GetData run. GetData_ narrows the owners to the selected Wohnung ids and
 * asks GetSlaves for rows. GetSlaves uses GetItems, which computes each owner's share of every
 * booking on accounts with a nonzero current-year balance, and then joins those shares to their
 * accounts and bookings. One Master is built per owner returned by GetGemeinschaftEigentümers. An
 * empty owner selection, a null Buchungen list, a null KostenVerteiler or a zero share sum stops
 * the whole run with an exception.
 */
namespace Lib.Reports.AusweisHndEig
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Lib.Abrechnung;
    using Lib.DB;
    using Lib.Manager;

    public class AusweisHndEigTask : BaseAbrechnungTask
    {
        protected override string GetFileName()
        {
            return "AusweisHndEig.bin";
        }

        public List<Master> GetData(DruckOptionen druckOptionen, HndAbrechnung abr)
        {
            List<Master> result;
            using (var db = DatabaseFactory.CreateDatabase())
            {
                db.Open();
                result = this.GetData_(db, druckOptionen, abr);
                // The result is stored before it is returned, so GetTestData can replay it later
                // without touching the database.
                this.SaveData(result);
            }

            return result;
        }

        public List<Master> GetTestData()
        {
            // The cast expects a list written by GetData of this task. A null result is treated as
            // no earlier run and raises the message asking the user to run the report first.
            var result = (List<Master>)this.ReadData();
            if (result == null)
            {
                throw new ApplicationException("Bitte erst einmal den Report Eigentümerausweis Haushaltsnahe Dienstleistungen ausführen!");
            }

            return result;
        }

        public List<Master> GetData_(Database db, DruckOptionen druckOptionen, HndAbrechnung abrechnung)
        {
            var eigentümers = this.GetRelevanteEigentümer(abrechnung, druckOptionen.WohnungIdList);
            if (eigentümers.Count == 0)
            {
                // An empty selection aborts the run instead of returning an empty list.
                throw new ApplicationException("Es gibt keine relevante Eigentümer!");
            }

            // Masters are created per owner in this list, while rows are matched by EigentümerId
            // from the full relevant list. An owner who is not in this list gets no statement,
            // even if rows exist for them.
            var hauptEigentümers = new EigentümerManager(db).GetGemeinschaftEigentümers(eigentümers);

            var wohnungen = abrechnung.Wohnungen;
            var slaves = this.GetSlaves(abrechnung, eigentümers);
               
            var gebäude = abrechnung.Gebäude;
            var verwalter = new VerwalterManager(db).SelectById();
            var objekttypes = new ObjekttypManager(db).Select();
            var zahlungsarten = new ZahlungsartenManager(db).Select();
            // Sums GetFläche over all Wohnungen of the Abrechnung, not just the selected ones. For
            // example, units of 60 and 80 give 140 even when only one of them is printed.
            var gesamtfläche = abrechnung.Wohnungen.Sum(x => x.GetFläche(abrechnung.Periode));
            var res = new List<Master>();
            foreach (var eigentümer in hauptEigentümers)
            {
                // Rows are ordered by the booking's HndType, then the booked account's Nummer,
                // then booking date and id, and finally by the distributing account's Nummer in
                // descending order.
                var mysSlaves = slaves.FindAll(x => x?.EigentümerId == eigentümer.Id).OrderBy(x => x.Buchung?.HndType).ThenBy(x => x.UmlagekontoBuchung?.Nummer).ThenBy(x => x.Buchung?.Buchungsdatum).ThenBy(x => x.Buchung?.Id).ThenByDescending(x => x.Umlagekonto?.Nummer).ToList();
                // Owners without rows are skipped, so the result can be shorter than
                // hauptEigentümers.
                if (mysSlaves.Count <= 0)
                {
                    continue;
                }

                // The owner's WohnungId must exist in abrechnung.Wohnungen, because
                // GetObjekttypBezeichnung reads wohnung.ObjekttypId.
                var wohnung = wohnungen.Find(x => x?.Id == eigentümer.WohnungId);
                var zahlungsart = ZahlungsartenManager.GetZahlungsart(zahlungsarten, eigentümer.ZahlungsartId);
                // Verwalter is given an empty Bankkonto, so no account data of the Verwalter
                // reaches these statements.
                var master = new Master
                                 {
                                     EigentümerId = eigentümer.Id, 
                                     Von = abrechnung.Periode.Von, 
                                     Bis = abrechnung.Periode.Bis, 
                                     Abrechnungsperiode = (int?)abrechnung.PeriodeType, 
                                     AppName = druckOptionen.AppName, 
                                     ReportTyp = druckOptionen.AusweistypHnd,
                                     WwFaktor = druckOptionen.WwFaktor, 
                                     Eigentümer =
                                         new EigentümerRep(eigentümer, zahlungsart), 
                                     Wohnung =
                                         new Wohnung(
                                             wohnung, 
                                             abrechnung.Periode) { Objekttyp = this.GetObjekttypBezeichnung(wohnung, objekttypes) },
                                     Gebäude =
                                         new Gebäude(
                                             gebäude, 
                                             gesamtfläche), 
                                     Verwalter =
                                         new Verwalter(
                                             verwalter, 
                                             new Lib.Model.Bankkonto()), 
                                     Slave = mysSlaves
                                 };

                res.Add(master);
            }

            // The final order is by Wohnung Nummer, then owner Nachname, whatever the order of
            // hauptEigentümers was.
            return res.OrderBy(x => x.Wohnung?.Nummer).ThenBy(x => x.Eigentümer?.Nachname).ToList();
        }

        private List<Lib.Model.Eigentümer> GetRelevanteEigentümer(HndAbrechnung abrechnung, List<int> wohnungIdList)
        {
            // Null owners and owners whose WohnungId is not in the list are dropped. An empty id
            // list therefore yields no owners, and GetData_ throws.
            var res = abrechnung.Eigentümers.Where(x => x != null && wohnungIdList.Contains(x.WohnungId)).ToList();
            return res;
        }

        private string GetObjekttypBezeichnung(Lib.Model.Wohnung wohnung, List<Lib.Model.Objekttyp> objekttyps)
        {
            var objekttyp = objekttyps.Find(x => x?.Id == wohnung.ObjekttypId);
            if (objekttyp != null)
            {
                return objekttyp.Bezeichnung;
            }

            // Fallback text used when no Objekttyp has the Wohnung's ObjekttypId.
            return "<kein Typ>";
        }

        private List<Slave> GetSlaves(HndAbrechnung abrechnung, List<Lib.Model.Eigentümer> eigentümers)
        {
            // Only accounts whose absolute SaldoAktJahr is at least 0.005 take part. For example,
            // a balance of 0.004 is left out, while -0.01 is kept.
            var relUmlagekonten = abrechnung.Umlagekonten.FindAll(x => x != null && Math.Abs(x.SaldoAktJahr) >= 0.005);
            var items = this.GetItems(abrechnung, relUmlagekonten, eigentümers);
            var buchungen = abrechnung.Buchungen;
            var umlagekonten = abrechnung.Umlagekonten;

            // These are inner joins: an item survives only if its UmlagekontoId and BuchungId both
            // match, and the booking's own UmlagekontoId also matches an account. Umlagekonto is
            // the account the item was computed for, and UmlagekontoBuchung is the one the booking
            // names. A duplicate id in either list would produce one row per match.
            var res = (from hndAbrechnung in items
                       join umlagekonto in umlagekonten on hndAbrechnung.UmlagekontoId equals umlagekonto.Id
                       join buchung in buchungen on hndAbrechnung.BuchungId equals buchung.Id
                       join umlagekontoBuchung in umlagekonten on buchung.UmlagekontoId equals umlagekontoBuchung.Id
                       select
                           new Slave
                               {
                                   // PersonId holds the owner's Id, set in GetItems, and GetData_
                                   // groups the rows by this value.
                                   EigentümerId = hndAbrechnung.PersonId,
                                   AnzahlMieter = 1, 
                                   HndAbrechnung = hndAbrechnung, 
                                   Buchung = new Buchung(buchung), 
                                   Umlagekonto =
                                       new Umlagekonto(umlagekonto), 
                                   UmlagekontoBuchung =
                                       new Umlagekonto(umlagekontoBuchung)
                               }).ToList();

            return res;
        }

        /// <summary>
        /// Creates one item per owner, account and booking on that account. For example, 3 owners
        /// and 2 accounts with 5 bookings each give 30 items. Each item stores the result of
        /// KostenVerteiler.GetAnteilKosten for the owner's WohnungId and Periode.
        /// </summary>
        private List<HndItem> GetItems(
            HndAbrechnung abrechnung, 
            List<Lib.Model.Umlagekonto> umlagekonten, 
            List<Lib.Model.Eigentümer> eigentümers)
        {
            var res = new List<HndItem>();
            foreach (var eigentümer in eigentümers.Where(x => x != null))
            {
                foreach (var umlagekonto in umlagekonten.Where(x => x != null))
                {
                    // A null Buchungen list aborts the run rather than counting as an account with
                    // no bookings.
                    if (umlagekonto.Buchungen == null)
                    {
                        throw new NullReferenceException("umlagekonto.Buchungen");
                    }

                    foreach (var buchung in umlagekonto.Buchungen)
                    {
                        // The check runs inside the booking loop, so it is reached only when at
                        // least one booking exists.
                        if (abrechnung.KostenVerteiler == null)
                        {
                            throw new NullReferenceException("abrechnung.KostenVerteiler");
                        }

                        var k = abrechnung.KostenVerteiler.GetAnteilKosten(
                            eigentümer.WohnungId, 
                            eigentümer.Periode, 
                            umlagekonto.Id, 
                            buchung.Id);
                        // A K1 AnteileSummeSchlüssel of exactly 0.0 aborts the whole run with a
                        // message naming the booking. Because the comparison is exact, any nonzero
                        // sum passes.
                        if (k.K1.AnteileSummeSchlüssel.Equals(0.0))
                        {
                            throw new ApplicationException(
                                "Die Buchung " + buchung.Buchungstext
                                + " kann nicht korrekt umgelegt werden. Sie haben für den ersten Umlageschlüssel keine Verbräuche angegeben.\n\nDie Auswertung wird abgebrochen!");
                        }

                        // Gesamt is set to 0.0, and GesamtBetrag falls back to 0.0 when HndValue
                        // is null. The share values are taken for the Abrechnung's Periode, while
                        // GetAnteilKosten above used the owner's Periode.
                        var hndItem = new HndItem
                                          {
                                              Von = abrechnung.Periode.Von, 
                                              Bis = abrechnung.Periode.Bis, 
                                              Abrechnungsperiode = (int?)abrechnung.PeriodeType, 
                                              PersonId = eigentümer.Id, 
                                              BuchungId = buchung.Id, 
                                              Ergebnis1 =
                                                  k.K1.BetragVerteilt, 
                                              Ergebnis2 =
                                                  k.K2.BetragVerteilt, 
                                              GesamtBetrag =
                                                  buchung.HndValue ?? 0.0, 
                                              Gesamt = 0.0, 
                                              Schlüsselanteil1 =
                                                  k.K1.GetAnteile(
                                                      abrechnung.Periode), 
                                              Schlüsselsumme1 =
                                                  k.K1.GetAnteileSummeSchlüssel(
                                                      abrechnung.Periode), 
                                              Schlüsselanteil2 =
                                                  k.K2.GetAnteile(
                                                      abrechnung.Periode), 
                                              Schlüsselsumme2 =
                                                  k.K2.GetAnteileSummeSchlüssel(
                                                      abrechnung.Periode), 
                                              Gesamt1 =
                                                  k.K1.BetragZuVerteilen, 
                                              Gesamt2 =
                                                  k.K2.BetragZuVerteilen,
                                              UmlagekontoId = umlagekonto.Id
                                          };

                        res.Add(hndItem);
                    }
                }
            }

            return res;
        }
    }
}
