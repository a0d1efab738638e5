/*
 * Builds the tenant mail-merge rows. GetData opens one database connection and passes it to
 * GetData_. GetData_ loads bank accounts, addresses, flats with their counts, buildings, building
 * accounts, the manager, tenants, tenant addresses and payment types as complete lists, and
 * computes flat costs for the reference date. The loop then joins these by id in memory for each
 * tenant and adds one Slave row per tenant address, with the tenant wrapped together with its
 * current person count and payment type. GetTestData returns one fixed row from helpers.
 */
#region Using

using System;
using System.Collections.Generic;
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;
using Gebäude = Lib.Reports.Serienbriefe.Gebäude;
using Wohnung = Lib.Reports.Serienbriefe.Wohnung;
using Verwalter = Lib.Reports.Serienbriefe.Verwalter;


#endregion

namespace Lib.Reports.Serienbriefe.Mieters
{
    using Adresse = Lib.Model.Adresse;

    /// <summary>
    /// Collects one merge row per tenant and address, for all tenants in the database.
    /// </summary>
    public class SerienbriefeMieterTask
    {
        /// <summary>
        /// Creates and opens the connection for GetData_ only. The using block disposes it before
        /// the list is returned, and also when GetData_ throws.
        /// </summary>
        [NotNull]
        public static List<Slave> GetData(System.DateTime bezugsdatum)
        {
            List<Slave> result;
            using (Database db = DatabaseFactory.CreateDatabase())
            {
                db.Open();
                result = GetData_(bezugsdatum, db);
            }
            return result;
        }

        /// <summary>
        /// Needs an open db. No query runs inside the loop; every lookup is a linear List.Find over
        /// the lists read above, so missing records show up as null rather than as a database
        /// error.
        /// </summary>
        [NotNull]
        private static List<Slave> GetData_(System.DateTime bezugsdatum, Database db)
        {
            var result = new List<Slave>();
            var bankkontenManager = new BankkontenManager(db);
            List<Model.Bankkonto> bankkonten = bankkontenManager.Select();
            var adressenManager = new AdressenManager(db);
            List<Adresse> adressen = adressenManager.Select();
            // Salutations are filled in before the addresses are passed on to the rows.
            adressenManager.KomplettiereAnreden(adressen);
            var wohnungenManager = new WohnungenManager(db);
            List<Model.Wohnung> wohnungen = wohnungenManager.SelectMitWohnungszahlen();
            TaskHelper.FillWohnungenMitEtagenUndObjekttypen(wohnungen, db);
            // Costs are worked out on the reference date for every flat; a flat without costs gets
            // a null Kosten.
            var kosten = TaskHelper.GetWohnungskosten(wohnungen, bezugsdatum, db);
            var gebäudenManager = new GebäudenManager(db);
            List<Model.Gebäude> gebäude = gebäudenManager.Select();
            // Building accounts are built from the buildings and the already loaded bank accounts,
            // so both lists must be read first.
            List<Gebäudekonten> gebäudeKonten = TaskHelper.GetGebäudeKonten(gebäude, bankkonten, db);
            // SelectById takes no argument here and is called once, so the same manager record is
            // used for every row.
            var verwalter = new VerwalterManager(db).SelectById();
            // The first account marked as the manager's account is used; if there is none, null is
            // passed on.
            Model.Bankkonto verwalterBk = bankkonten.Find(
                                                    x =>
                                                        x != null
                                                        && x
                                                           .IstVerwalterBankkonto
                                                   );
            // A single manager object is shared by every row.
            var verwalterSrbm = new Verwalter(verwalter, verwalterBk);
            var mieters = new MieterManager(db).Select();
            var mieteradressen = new MieteradressenManager(db).Select();
            var zahlungsarten = new ZahlungsartenManager(db).Select();
            foreach (var mieter in mieters)
            {
                // Resolved once per tenant, before the flat check, and reused for all of that
                // tenant's rows.
                string zahlungsart = ZahlungsartenManager.GetZahlungsart(
                                                                         zahlungsarten,
                                                                         mieter
                                                                        .ZahlungsartId
                                                                        );
                // Flats are matched on Id against the tenant's WohnungId; the guard skips null
                // list entries.
                Model.Wohnung wohnung = wohnungen.Find(
                                                       x =>
                                                           x != null &&
                                                           x.Id == mieter.WohnungId
                                                      );
                // A tenant without a flat stops the whole export instead of being skipped.
                if (wohnung==null)
                {
                    throw new NullReferenceException($"Wohnung mit Id={mieter.WohnungId} wurde nicht gefunden!");
                }
                var wohnungSrbm = new Wohnung(wohnung);
                Model.Gebäude geb = gebäude.Find(x => x != null && x.Id == wohnung.GebäudeId);
                Gebäudekonten gebk = gebäudeKonten.Find(x => x != null && x.GebäudeId == wohnung.GebäudeId);
                // Unlike the owner export, a missing building also stops the export. Both messages
                // name only the missing object, not its id.
                if (geb == null)
                {
                    throw new NullReferenceException("gebäude");
                }
                if (gebk == null)
                {
                    throw new NullReferenceException("gebäudeKonto");
                }
                // One building object per tenant, shared by all address rows of that tenant.
                var gebäudeSrbm = new Gebäude(geb, gebk);
                AlleKosten kostenSrbm = kosten.Find(x => x != null && x.WohnungId == wohnung.Id);
                // There is no check here: a BankkontoId that matches no account gives a null
                // bankkonto in the row.
                Model.Bankkonto bankkonto = bankkonten.Find(x => x != null && x.Id == mieter.BankkontoId);
                // The person count is the current one, not the one on the reference date.
                WohnungszahlPeriode personenzahl = wohnung.GetPersonenzahlAktuell();
                // Matches on MieterId and keeps the order of the loaded address list, which
                // becomes the row order.
                var aktuelleMieteradressen = mieteradressen.FindAll(x => x != null && x.MieterId == mieter.Id);
                // A tenant with several addresses yields one letter row for each; one with no
                // address yields no row.
                foreach (MieterAdresse mieterAdresse in aktuelleMieteradressen)
                {
                    // Each row gets its own shallow copy of the tenant.
                    var mieterSrbm = new Mieter(mieter.ShallowCopy(), personenzahl, zahlungsart);
                    // The address lookup is not checked, so an AdresseId with no match puts a null
                    // address into the row instead of throwing as the owner export does.
                    Slave m = new Slave(
                                        adressen.Find(x => x != null && x.Id == mieterAdresse.AdresseId),
                                        bankkonto,
                                        verwalterSrbm,
                                        gebäudeSrbm,
                                        wohnungSrbm,
                                        kostenSrbm,
                                        mieterSrbm
                                       );
                    result.Add(m);
                }
            }
            // Rows are grouped by tenant, in tenant order; with no tenants the list is empty.
            return result;
        }

        /// <summary>
        /// One fixed row built from test helpers, for designing the Word template without a
        /// database.
        /// </summary>
        public static List<Slave> GetTestData()
        {
            var result = new List<Slave> ();
            // All parts come from TestdataHelper; no database connection is opened.
            Model.Mieter mieter = TestdataHelper.GetMieter();
            Model.Bankkonto mieterBk = TestdataHelper.GetBankkonto1();
            Model.Adresse adresse = TestdataHelper.GetAdresse();
            Model.Gebäude gebäude = TestdataHelper.GetGebäude();
            Model.Wohnung wohnung = TestdataHelper.GetWohnung();
            Verwalter verwalter = new Verwalter(TestdataHelper.GetVerwalter(), TestdataHelper.GetBankkontoVerwalter());
            // Building accounts for building id 1, with three helper accounts in constructor
            // order.
            Gebäudekonten gebäudeConto = new Gebäudekonten(
                                                           1,
                                                           TestdataHelper.GetBankkontoHauptGebäude(),
                                                           TestdataHelper.GetBankkontoGebäudeRücklage1(),
                                                           TestdataHelper.GetBankkontoGebäudeRücklage12()
                                                          );
            Gebäude gebäudeSrbm = new Gebäude(gebäude, gebäudeConto);
            Wohnung wohnungSrbm = new Wohnung(wohnung);
            AlleKosten kosten = TestdataHelper.GetAlleKosten();
            // The person count is fixed at 1 for a period that starts and ends today, and the
            // payment type is the literal text "zahlungsart".
            Mieter mieterSrbm = new Mieter(
                                           mieter,
                                           new WohnungszahlPeriode()
                                           {
                                               Anzahl=1,
                                               Periode=new Periode(
                                                                   System.DateTime.Today,
                                                                   System.DateTime.Today
                                                                  )
                                           },
                                           "zahlungsart"
                                          );
            // Uses the same argument order as the real rows in GetData_, so the test row fills the
            // same fields.
            Slave model=new Slave(adresse,
                        mieterBk,
                        verwalter,
                        gebäudeSrbm,
                        wohnungSrbm,
                        kosten,
                        mieterSrbm);
            result.Add(model);
            return result;
        }

    }


}
