/*
 * Builds the owner mail-merge rows. One open database connection loads every bank account,
 * address, flat, building, building account set, the manager, all owners, owner addresses and
 * payment types as complete lists, and flat costs are computed for the reference date. GetData
 * creates and opens that connection and hands it to GetData_. GetData_ joins the lists in memory
 * by id, one owner at a time, and emits one Slave row per owner address. GetTestData builds a
 * single row from fixed helper values instead.
 */
#region Using

using System;
using System.Collections.Generic;
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;
using Gebäude = Lib.Reports.Serienbriefe.Gebäude;
using Wohnung = Lib.Reports.Serienbriefe.Wohnung;

#endregion

namespace Lib.Reports.Serienbriefe.Eigentümers
{
    using Adresse = Lib.Model.Adresse;

    /// <summary>
    /// Same shape as the tenant export, but for owners and their addresses.
    /// </summary>
    public class SerienbriefeEigentümerTask
    {
        /// <summary>
        /// Opens a new connection, lets GetData_ do all the reading, and returns the list after the
        /// using block has disposed the connection. If GetData_ throws, the connection is still
        /// disposed and the exception reaches the caller with no rows.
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
        /// Expects db to be open already. Each table is read completely before the loop, and every
        /// lookup afterwards is a linear List.Find, so no further queries run per owner. With no
        /// owners the empty list is returned.
        /// </summary>
        [NotNull]
        private static List<Slave> GetData_(System.DateTime bezugsdatum, Database db)
        {
            var result = new List<Slave>();
            var bankkontenManager = new BankkontenManager(db);
            List<Model.Bankkonto> bankkonten = bankkontenManager.Select();
            var adressenManager = new AdressenManager(db);
            List<Adresse> adressen = adressenManager.Select();
            // Runs before the loop, so the address objects later found by id already carry their
            // completed salutations.
            adressenManager.KomplettiereAnreden(adressen);
            var wohnungenManager = new WohnungenManager(db);
            List<Model.Wohnung> wohnungen = wohnungenManager.SelectMitWohnungszahlen();
            TaskHelper.FillWohnungenMitEtagenUndObjekttypen(wohnungen, db);
            // Costs are keyed by WohnungId; a flat with no entry gives a null kostenSrbm further
            // down, and that null is not checked.
            var kosten = TaskHelper.GetWohnungskosten(wohnungen, bezugsdatum, db);
            var gebäudenManager = new GebäudenManager(db);
            List<Model.Gebäude> gebäude = gebäudenManager.Select();
            List<Gebäudekonten> gebäudeKonten = TaskHelper.GetGebäudeKonten(gebäude, bankkonten, db);
            // The manager and the manager's account are loaded once and shared by all rows.
            var verwalter = new VerwalterManager(db).SelectById();
            Model.Bankkonto verwalterBk = bankkonten.Find(
                                                    x =>
                                                        x != null
                                                        && x
                                                           .IstVerwalterBankkonto
                                                   );
            var verwalterSrbm = new Verwalter(verwalter, verwalterBk);
            var eigentümer = new EigentümerManager(db).Select();
            var eigentümeradressen = new EigentümeradressenManager(db).Select();
            var zahlungsarten = new ZahlungsartenManager(db).Select();
            foreach (var itemEigentümer in eigentümer)
            {
                Model.Wohnung wohnung = wohnungen.Find(
                                                       x =>
                                                           x != null &&
                                                           x.Id == itemEigentümer.WohnungId
                                                      );
                // An owner whose flat is missing stops the whole export.
                if (wohnung == null)
                {
                    // The throw discards all rows built so far, so GetData returns nothing for any
                    // owner.
                    throw new NullReferenceException(
                                                     string.Format(
                                                                   "Wohnung mit Id={0} wurde nicht gefunden!",
                                                                   itemEigentümer.WohnungId
                                                                  )
                                                    );
                }
                var wohnungSrbm = new Wohnung(wohnung);
                // Unlike the tenant export, a missing building is not checked here, so it is
                // passed on as null.
                Model.Gebäude geb = gebäude.Find(x => x != null && x.Id == wohnung.GebäudeId);
                // Building accounts are matched on GebäudeId, not Id. Unlike the building itself,
                // a missing account set throws.
                Gebäudekonten gebk = gebäudeKonten.Find(x => x != null && x.GebäudeId == wohnung.GebäudeId);
                if (gebk == null)
                {
                    throw new NullReferenceException(
                                                     $"Gebäudekonto für Gebäude mit Id={wohnung.GebäudeId} wurde nicht gefunden!"
                                                    );
                }
                // Built once per owner and shared by all of that owner's address rows; geb may be
                // null here.
                var gebäudeSrbm = new Gebäude(geb, gebk);
                AlleKosten kostenSrbm = kosten.Find(x => x != null && x.WohnungId == wohnung.Id);
                // The owner account is not checked: an owner whose BankkontoId matches no account
                // gets a null bankkonto in every row.
                Model.Bankkonto bankkonto = bankkonten.Find(x => x != null && x.Id == itemEigentümer.BankkontoId);
                string zahlungsart = ZahlungsartenManager.GetZahlungsart(
                                                                         zahlungsarten,
                                                                         itemEigentümer
                                                                        .ZahlungsartId
                                                                        );
                // Holds all addresses of the owner in the order the manager returned them, and
                // that order becomes the row order.
                var aktuelleEigentümeradressen = eigentümeradressen.FindAll(x => x != null && x.EigentümerId == itemEigentümer.Id);
                // One row per owner address; an owner without an address yields no row.
                foreach (EigentümerAdresse itemEigentümeradresse in aktuelleEigentümeradressen)
                {
                    // Each row gets its own shallow copy of the owner.
                    var items = itemEigentümer.ShallowCopy();
                    Adresse adEigentümer = adressen.Find(x => x != null && x.Id == itemEigentümeradresse.AdresseId);
                    // A missing address stops the export here, unlike in the tenant export.
                    if (adEigentümer==null)
                    {
                        throw new NullReferenceException($"Adresse mit Id = {itemEigentümeradresse.AdresseId} ist nicht gefunden!");
                    }
                    // Unlike the tenant rows, the owner copy and the payment type text go straight
                    // to Slave instead of being wrapped together with a person count.
                    Slave m = new Slave(
                                        adEigentümer,
                                        bankkonto,
                                        verwalterSrbm,
                                        gebäudeSrbm,
                                        wohnungSrbm,
                                        kostenSrbm,
                                        items,
                                        zahlungsart
                                       );
                    result.Add(m);
                }
            }
            // Rows come grouped by owner, in owner order, then by address within each owner.
            return result;
        }

        /// <summary>
        /// A single fixed row for template design without a database.
        /// </summary>
        public static List<Slave> GetTestData()
        {
            var result = new List<Slave> ();
            // Every value comes from TestdataHelper, so the row is filled with the same Slave type
            // as the real rows and no database is involved.
            Model.Eigentümer eigentümer = TestdataHelper.GetEigentümer();
            Model.Bankkonto bankkonto1 = TestdataHelper.GetBankkonto1();
            Model.Adresse adresse = TestdataHelper.GetAdresse();
            Model.Gebäude gebäude = TestdataHelper.GetGebäude();
            Model.Wohnung wohnung = TestdataHelper.GetWohnung();
            Verwalter verwalter = new Verwalter(TestdataHelper.GetVerwalter(), TestdataHelper.GetBankkontoVerwalter());
            // Building accounts for building id 1, with three accounts from the helpers in
            // constructor order.
            Gebäudekonten gebäudekonten = new Gebäudekonten(
                                                           1,
                                                           TestdataHelper.GetBankkontoHauptGebäude(),
                                                           TestdataHelper.GetBankkontoGebäudeRücklage1(),
                                                           TestdataHelper.GetBankkontoGebäudeRücklage12()
                                                          );
            Gebäude gebäudeSrbm = new Gebäude(gebäude, gebäudekonten);
            Wohnung wohnungSrbm = new Wohnung(wohnung);
            AlleKosten kosten = TestdataHelper.GetAlleKosten();
            // The payment type argument is the literal text "zahlungsart", so the merge output
            // shows that word in its field.
            Slave model=new Slave(adresse,
                        bankkonto1,
                        verwalter,
                        gebäudeSrbm,
                        wohnungSrbm,
                        kosten,
                        eigentümer,"zahlungsart");
            result.Add(model);
            return result;
        }
    }
}
