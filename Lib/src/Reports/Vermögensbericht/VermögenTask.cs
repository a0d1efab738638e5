/*
 * Builds the asset report for one building as a single Master that carries the period and a flat
 * list of Slave lines coded by Typ and Untertyp. GetData_ loads flats, bookings and manual asset
 * entries once and passes them to helpers that compute reserve balances, building-account
 * balances, owner balances and allocation-account amounts, which it then splits by sign into
 * receivables and liabilities. A group left empty gets one blank manual line. GetData also hands
 * the built list to SaveData, and GetTestData returns what ReadData yields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Extensions;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;

namespace Lib.Reports.Vermögensbericht
{
    using Buchung = Lib.Model.Buchung;
    using Gebäude = Lib.Model.Gebäude;
    using Umlagekonto = Lib.Model.Umlagekonto;

    public class VermögenTask : BaseAbrechnungTask
    {
        /// <summary>
        /// Builds the report on its own connection and passes the result to SaveData before the
        /// connection is closed and the list returned.
        /// </summary>
        [NotNull]
        public List<Master> GetData([NotNull] DruckOptionen optionen)
        {
            List<Master> list;
            using (Database db = DatabaseFactory.CreateDatabase())
            {
                db.Open();
                list = GetData_(db, optionen);
                SaveData(list);
            }
            return list;
        }

        /// <summary>
        /// Casts what ReadData yields to the list type and throws ApplicationException when it is
        /// null, which the message ties to the report not having been run yet.
        /// </summary>
        [NotNull]
        public List<Master> GetTestData()
        {
            var list = (List<Master>) ReadData();
            if (list == null)
            {
                throw new ApplicationException("Bitte erst einmal den Report 'Vermögensbericht' ausführen!");
            }
            return list;
        }

        protected override string GetFileName()
        {
            return "Vermögensbericht.bin";
        }

        /// <summary>
        /// Requires a selected building that exists: a null GebäudeId throws ApplicationException,
        /// an unknown id throws NullReferenceException. Bookings and manual entries are loaded once
        /// and shared by the helpers below; groups are appended in code order 10, 20/10, 20/20,
        /// 20/30, 30/10, 30/20, 30/30, 40/10, which is the order of the Slave list.
        /// </summary>
        [NotNull]
        public static List<Master> GetData_(Database db, [NotNull] DruckOptionen optionen)
        {
            List<Master> result = new List<Master>();
            if (optionen.GebäudeId == null)
            {
                throw new ApplicationException("Gebäude ist nicht ausgewählt!");
            }
            int gebäudeId = optionen.GebäudeId.Value;
            Gebäude gebäude = new GebäudenManager(db).Select(gebäudeId, false);
            if (gebäude == null)
            {
                throw new NullReferenceException(string.Format("Gebäude mit Id={0} wurde nicht gefunden!", optionen.GebäudeId));
            }
            Periode periode = GetPeriode(gebäude, optionen);
            Master master = new Master
                            {
                                Gebäude = new GebäudeBase(gebäude),
                                Von = periode.Von,
                                Bis = periode.Bis,
                                Slave = new List<Slave>()
                            };
            List<Slave> slaves = master.Slave;
            List<Lib.Model.Wohnung> wohnungen = new WohnungenManager(db).SelectByGebäude(gebäudeId, true);
            List<Buchung> buchungen = new BuchungenManager(db).SelectByGebäude(gebäudeId, true);
            // Only manual asset entries dated inside the period reach the GetList groups below.
            List<Gebäudevermögen> gebäudevermögens = new GebäudevermögenManager(db).SelectByGebäude(gebäudeId).FindAll(x => x != null && periode.IstInPeriode(x.Datum));
            // Reserve balances run up to the period end; their lines all get Typ 10.
            List<Slave> rücklagen = GetRücklagen(db, gebäudeId, buchungen, periode.Bis);
            // A blank manual line keeps the group present when the building has no reserve
            // account; the same pattern follows for every group below.
            if (rücklagen.Count == 0)
            {
                rücklagen.Add(new Slave {Manuell = true});
            }
            foreach (Slave slave in rücklagen)
            {
                slave.Typ = 10;
            }
            slaves.AddRange(rücklagen);

            EigentümerManager eigentümerManager = new EigentümerManager(db);
            List<Zahlungsart> zahlungsarten = new ZahlungsartenManager(db).Select();
            List<Eigentümer> eigentümers = eigentümerManager.SelectByGebäude(gebäudeId);
            eigentümerManager.KomplettiereAdressen(eigentümers, false);
            List<Slave> erstListe = GetEigentümers(eigentümers, wohnungen, buchungen, zahlungsarten, periode);
            // Owner balances split by sign: negative ones become receivables from third parties,
            // positive ones liabilities placed in group 30/30 further down. Zero cannot occur,
            // since GetEigentümers drops balances within 0.005 of zero.
            List<Slave> forderungenDrittenSlaves = erstListe.FindAll(x => x != null && x.Summe < 0.0);
            List<Slave> verbindlichkeitenDrittenSlaves = erstListe.FindAll(x => x != null && x.Summe > 0.0);
            List<Slave> umlagekontos = GetUmlagekonten(db, gebäudeId, buchungen, periode);

            if (forderungenDrittenSlaves.Count == 0)
            {
                forderungenDrittenSlaves.Add(new Slave {Manuell = true});
            }
            foreach (Slave slave in forderungenDrittenSlaves)
            {
                // Receivables are shown positive; for example an owner balance of −120.50 appears
                // as 120.50. On a blank line Summe is 0 and stays 0.
                slave.Summe = Math.Abs(slave.Summe);
                slave.Typ = 20;
                slave.Untertyp = 10;
            }
            slaves.AddRange(forderungenDrittenSlaves);

            // Building-account balances: zero or positive ones become receivables from banks
            // (20/20), negative ones liabilities to banks (30/10); liste serves both groups.
            List<Slave> liste = GetKreditinstitute(db, gebäudeId, buchungen, periode.Bis);
            List<Slave> forderungenKreditinstituteSlaves = liste.FindAll(x => x != null && x.Summe >= 0.0);
            // Manual entries of this type keep their stored Betrag and its sign.
            forderungenKreditinstituteSlaves.AddRange(GetList(gebäudevermögens, Vermögentyp.ForderungenKreditinstitute));
            if (forderungenKreditinstituteSlaves.Count == 0)
            {
                forderungenKreditinstituteSlaves.Add(new Slave {Manuell = true});
            }
            foreach (Slave slave in forderungenKreditinstituteSlaves)
            {
                slave.Typ = 20;
                slave.Untertyp = 20;
            }
            slaves.AddRange(forderungenKreditinstituteSlaves);

            // Positive allocation-account amounts join the manual ForderungenDritte entries in
            // group 20/30.
            List<Slave> forderungenUmlagen = umlagekontos.FindAll(x => x != null && x.Summe > 0.0);
            forderungenUmlagen.AddRange(GetList(gebäudevermögens, Vermögentyp.ForderungenDritte));
            if (forderungenUmlagen.Count == 0)
            {
                forderungenUmlagen.Add(new Slave {Manuell = true});
            }
            foreach (Slave slave in forderungenUmlagen)
            {
                slave.Typ = 20;
                slave.Untertyp = 30;
            }
            slaves.AddRange(forderungenUmlagen);

            List<Slave> verbindlichkeitenKreditinstituteSlaves = liste.FindAll(x => x != null && x.Summe < 0.0);
            List<Slave> manuelleVerbindlichkeitenKreditinstitute = GetList(gebäudevermögens, Vermögentyp.VerbindlichkeitenKreditinstitute);
            verbindlichkeitenKreditinstituteSlaves.AddRange(manuelleVerbindlichkeitenKreditinstitute);
            if (verbindlichkeitenKreditinstituteSlaves.Count == 0)
            {
                verbindlichkeitenKreditinstituteSlaves.Add(new Slave {Manuell = true});
            }
            foreach (Slave slave in verbindlichkeitenKreditinstituteSlaves)
            {
                // Only computed balances are turned positive; manual entries and blank lines keep
                // their stored sign.
                if (!slave.Manuell)
                {
                    slave.Summe = Math.Abs(slave.Summe);
                }
                slave.Typ = 30;
                slave.Untertyp = 10;
            }
            slaves.AddRange(verbindlichkeitenKreditinstituteSlaves);
            // Negative allocation-account amounts become positive liabilities in group 30/20
            // before the manual VerbindlichkeitenDritte entries, which keep their sign, are
            // appended.
            List<Slave> verbindlichkeitenDrittenUmlagen = umlagekontos.FindAll(x => x != null && x.Summe < 0.0);
            foreach (Slave item in verbindlichkeitenDrittenUmlagen)
            {
                item.Summe = Math.Abs(item.Summe);
            }
            List<Slave> manuelleVerbindlichkeitenDritte = GetList(gebäudevermögens, Vermögentyp.VerbindlichkeitenDritte);
            verbindlichkeitenDrittenUmlagen.AddRange(manuelleVerbindlichkeitenDritte);
            if (verbindlichkeitenDrittenUmlagen.Count == 0)
            {
                verbindlichkeitenDrittenUmlagen.Add(new Slave {Manuell = true});
            }
            foreach (Slave slave in verbindlichkeitenDrittenUmlagen)
            {
                slave.Typ = 30;
                slave.Untertyp = 20;
            }
            slaves.AddRange(verbindlichkeitenDrittenUmlagen);
            // The positive owner balances split off earlier are placed only now, so they follow
            // the allocation liabilities.
            if (verbindlichkeitenDrittenSlaves.Count == 0)
            {
                verbindlichkeitenDrittenSlaves.Add(new Slave {Manuell = true});
            }
            foreach (Slave slave in verbindlichkeitenDrittenSlaves)
            {
                slave.Typ = 30;
                slave.Untertyp = 30;
            }
            slaves.AddRange(verbindlichkeitenDrittenSlaves);
            // Group 40/10 holds only the manual Sonstige entries from the period.
            List<Slave> sonstige = GetList(gebäudevermögens, Vermögentyp.Sonstige);
            if (sonstige.Count == 0)
            {
                sonstige.Add(new Slave {Manuell = true});
            }
            foreach (Slave slave in sonstige)
            {
                slave.Typ = 40;
                slave.Untertyp = 10;
            }
            slaves.AddRange(sonstige);

            result.Add(master);
            return result;
        }
        /// <summary>
        /// A user-defined range wins; otherwise IstHkPeriode picks the building's heating-cost
        /// period, and its absence the service-charge period.
        /// </summary>
        [NotNull]
        private static Periode GetPeriode([NotNull] Gebäude gebäude, [NotNull] DruckOptionen opt)
        {
            if (opt.IstBenutzerdefiniertePeriode)
            {
                return new Periode(opt.Von, opt.Bis);
            }
            if (!opt.IstHkPeriode)
            {
                return gebäude.AbrechnungsperiodeNebenkosten.Periode;
            }
            return gebäude.AbrechnungsperiodeHeizkosten.Periode;
        }

        /// <summary>
        /// Builds one line per reserve account of the building, in Gebäudekonto's own sort order,
        /// whose Summe is the GetSaldo balance over payments entered on or before bis. The filter
        /// uses Erfassungsdatum, the entry date, unlike GetEigentümers, which uses Buchungsdatum.
        /// Each account's bank account is loaded singly and wrapped in a new Bankkonto.
        /// </summary>
        [NotNull]
        private static List<Slave> GetRücklagen(Database db, int gebäudeId, [NotNull] List<Buchung> buchungen, DateTime bis)
        {
            List<Slave> result = new List<Slave>();
            List<Gebäudekonto> gebäudekontos = new GebäudekontenManager(db).SelectByGebäude(gebäudeId, false).FindAll(x => x?.Typ == GebäudekontoTyp.Rücklage);
            gebäudekontos.Sort();
            if (gebäudekontos.Count > 0)
            {
                List<Buchung> liste = buchungen.FindAll(x => x != null && x.Erfassungsdatum <= bis);
                BankkontenManager bankkontenManager = new BankkontenManager(db);
                foreach (Gebäudekonto gebäudekonto in gebäudekontos)
                {
                    Lib.Model.Bankkonto bankkonto = bankkontenManager.Select(gebäudekonto.BankkontoId, false);
                    double summe = GetSaldo(gebäudekonto.BankkontoId, liste);
                    result.Add(new Slave
                               {
                                   Bezeichnung = gebäudekonto.Bezeichnung,
                                   Summe = summe,
                                   Bankkonto = new Bankkonto(bankkonto)
                               });
                }
            }
            return result;
        }
        /// <summary>
        /// Turns the manual entries of one Vermögentyp into manual lines, keeping Betrag with its
        /// sign and sorting by Gebäudevermögen's own ordering.
        /// </summary>
        [NotNull]
        private static List<Slave> GetList([NotNull] List<Gebäudevermögen> list, Vermögentyp typ)
        {
            List<Slave> slaves = new List<Slave>();
            List<Gebäudevermögen> gebäudeVermögens = list.FindAll(x => x != null && x.Typ == typ);
            gebäudeVermögens.Sort();
            foreach (Gebäudevermögen item in gebäudeVermögens)
            {
                slaves.Add(new Slave
                           {
                               Bezeichnung = item.Bezeichnung,
                               Summe = item.Betrag,
                               Manuell = true
                           });
            }
            return slaves;
        }

        /// <summary>
        /// Same steps as GetRücklagen, but for accounts of type Gebäude; the balances keep their
        /// sign so the caller can split them into receivables and liabilities.
        /// </summary>
        [NotNull]
        private static List<Slave> GetKreditinstitute(Database db, int gebäudeId, [NotNull] List<Buchung> buchungen, DateTime bis)
        {
            List<Slave> result = new List<Slave>();
            List<Gebäudekonto> gebäudekontos = new GebäudekontenManager(db).SelectByGebäude(gebäudeId, false).FindAll(x => x != null && x.Typ == GebäudekontoTyp.Gebäude);
            gebäudekontos.Sort();
            if (gebäudekontos.Count > 0)
            {
                List<Buchung> liste = buchungen.FindAll(x => x != null && x.Erfassungsdatum <= bis);
                BankkontenManager bankkontenManager = new BankkontenManager(db);
                foreach (Gebäudekonto gebäudekonto in gebäudekontos)
                {
                    Lib.Model.Bankkonto bankkonto = bankkontenManager.Select(gebäudekonto.BankkontoId, false);
                    double summe = GetSaldo(gebäudekonto.BankkontoId, liste);
                    result.Add(new Slave
                               {
                                   Bezeichnung = gebäudekonto.Bezeichnung,
                                   Summe = summe,
                                   Bankkonto = new Bankkonto(bankkonto)
                               });
                }
            }
            return result;
        }
        /// <summary>
        /// Sums the payment bookings of one bank account, ignoring bookings that are not payments:
        /// Haben bookings subtract and any other Buchungstyp adds. Example: a non-Haben booking of
        /// 500 and a Haben booking of 120 give 380.
        /// </summary>
        private static double GetSaldo(int bankkontoId, [NotNull] List<Buchung> buchungen)
        {
            List<Buchung> buchungs = buchungen.FindAll(x => x != null && x.BankkontoId == bankkontoId && x.IstZahlung);
            return buchungs.Sum(
                                delegate(Buchung buchung)
                                {
                                    if (buchung.Buchungstyp != Buchungstyp.Haben)
                                    {
                                        return buchung.Betrag;
                                    }
                                    return -buchung.Betrag;
                                });
        }

        /// <summary>
        /// For each owner, nets the bookings dated up to the period end: Forderung bookings
        /// subtract, others add, and the total is rounded with Round. Example: a Forderung of 300
        /// and another booking of 250 give −50, which the caller lists as a receivable of 50. Null
        /// owners are skipped, balances within 0.005 of zero produce no line, and a non-zero
        /// balance whose flat is missing throws NullReferenceException.
        /// </summary>
        [NotNull]
        private static List<Slave> GetEigentümers([NotNull] List<Eigentümer> eigentümers, [NotNull] List<Lib.Model.Wohnung> wohnungen, [NotNull] List<Buchung> buchungen,
                                                  [NotNull] List<Zahlungsart> zahlungsarten, [NotNull] Periode periode)
        {
            List<Slave> list = new List<Slave>();
            List<Buchung> liste = buchungen.FindAll(x => x != null && x.Buchungsdatum <= periode.Bis);
            foreach (Eigentümer eigentümer in eigentümers)
            {
                if (eigentümer == null)
                {
                    continue;
                }
                string zahlungsart = ZahlungsartenManager.GetZahlungsart(zahlungsarten, eigentümer.ZahlungsartId);
                double num = liste.FindAll(x => x != null && x.EigentümerId == eigentümer.Id).Sum(x => x.IstForderung ? (-x.Betrag) : x.Betrag).Round();
                if (Math.Abs(num) > 0.005)
                {
                    Lib.Model.Wohnung wohnung = wohnungen.Find(x => x?.Id == eigentümer.WohnungId);
                    if (wohnung == null)
                    {
                        throw new NullReferenceException(string.Format("Wohnung mit Id={0} wurde nicht gefunden!", eigentümer.WohnungId));
                    }
                    string bezeichnung = wohnung.BezeichnungMitNummer + " - " + eigentümer.BezeichnungOhneDatum;
                    list.Add(new Slave
                             {
                                 Bezeichnung = bezeichnung,
                                 Summe = num,
                                 Wohnung = new Wohnung(wohnung, null),
                                 Eigentümer = new EigentümerRep(eigentümer, zahlungsart)
                             });
                }
            }
            // Lines whose flat number is null sort first, and ties keep their order because
            // OrderBy is stable.
            list = list.OrderBy(x => x?.Wohnung?.Nummer).ToList();
            return list;
        }

        /// <summary>
        /// Covers late entries: payments booked inside the period but entered after its end. For
        /// each allocation account flagged Vermögensbericht, the rounded sum of such payments is
        /// negated into a manual line. Example: late payments of 200 give −200, which the caller
        /// lists as a liability of 200; sums of exactly zero produce no line.
        /// </summary>
        [NotNull]
        private static List<Slave> GetUmlagekonten(Database db, int gebäudeId, [NotNull] List<Buchung> buchungen, [NotNull] Periode periode)
        {
            List<Slave> list = new List<Slave>();
            List<Buchung> buchungs = buchungen.FindAll(x => x != null && x.IstZahlung && periode.IstInPeriode(x.Buchungsdatum) && x.Erfassungsdatum > periode.Bis);
            foreach (Umlagekonto item in new UmlagekontenManager(db).SelectByGebäude(gebäudeId).FindAll(x => x != null && x.Vermögensbericht))
            {
                double num = -buchungs.FindAll(x => x != null && x.UmlagekontoId == item.Id).Sum(x => x.Betrag).Round();
                if (!num.Equals(0.0))
                {
                    list.Add(new Slave
                             {
                                 Bezeichnung = item.BezeichnungMitNummer,
                                 Summe = num,
                                 Manuell = true
                             });
                }
            }
            return list;
        }
    }
}
