/*
 * Builds a one-item list holding a SEPA mandate form for a tenant or an owner. GetData opens a
 * database and hands it to GetData_, which loads the management company record, the person's flat,
 * the person's address and the building's main bank account, then copies their fields into a
 * SepaMandat wrapped in a Slave. The istMieter flag decides whether the person's id is looked up
 * among tenants or owners. A missing record or an unusable creditor id ends in an exception
 * instead of a partly filled form.
 */
using System;
using System.Collections.Generic;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;

namespace Lib.Reports.Sepamandate
{
    using Adresse = Lib.Model.Adresse;
    using Verwalter = Lib.Model.Verwalter;

    /// <summary>
    /// Builds a single mandate form with the payer and creditor filled in and IBAN/BIC left as
    /// blank lines to be written in by hand.
    /// </summary>
    public static class DataForEmptyMandat
    {
        [NotNull]
        public static List<Slave> GetData(IPerson person, bool istMieter)
        {
            using (Database db = DatabaseFactory.CreateDatabase())
            {
                // GetData_ runs every query on this open connection before the using block
                // disposes it.
                db.Open();
                return new List<Slave> {GetData_(db, person, istMieter)};
            }
        }
        [NotNull]
        private static Slave GetData_(Database db, IPerson person, bool istMieter)
        {
            // The management company supplies the creditor name and address; the creditor id comes
            // from the building's main account.
            Verwalter verwalter = new VerwalterManager(db).SelectById();
            // The flat is loaded only to reach its building id, which selects the bank account
            // that supplies the creditor id.
            Lib.Model.Wohnung wohnung = new WohnungenManager(db).Select(person.WohnungId, false);
            // The address comes from the tenant or owner record with the person's Id, not from the
            // person object passed in.
            Adresse adresse = GetAdresse(db, person.Id, istMieter);
            Lib.Model.Bankkonto bankkonto = GetGebäudeBankkonto(db, wohnung.GebäudeId);
            SepaMandat sepaMandat = new SepaMandat
                                    {
                                        Strasse = adresse.Strasse1,
                                        Ort = adresse.Ort1,
                                        Plz = adresse.Plz1,
                                        Kontoinhaber = adresse.BezeichnungFürBank,
                                        GläubigerOrt = verwalter.Ort,
                                        GläubigerPlz = verwalter.Plz,
                                        GläubigerStrasse = verwalter.Strasse,
                                        GläubigerId = bankkonto.GläubigerId,
                                        GläubigerName = verwalter.Firma,
                                        Avisierungsfrist = 14,
                                        Iban = "______________________________",
                                        Bic = "______________________________"
                                    };
            return new Slave(sepaMandat);
        }

        [NotNull]
        private static Adresse GetAdresse(Database db, int id, bool istMieter)
        {
            // Both branches throw when the record or its address is missing, so this method never
            // returns null.
            if (istMieter)
            {
                Mieter mieter = new MieterManager(db).SelectKomplett(id);
                if (mieter == null)
                {
                    throw new NullReferenceException(string.Format("Mieter mit Id={0} wurde nicht gefunden!", id));
                }
                if (mieter.Adresse == null)
                {
                    throw new NullReferenceException("mieter.Adresse");
                }
                return mieter.Adresse;
            }
            Eigentümer eigentümer = new EigentümerManager(db).SelectKomplett(id);
            if (eigentümer == null)
            {
                throw new NullReferenceException(string.Format("Eigentümer mit Id={0} wurde nicht gefunden!", id));
            }
            if (eigentümer.Adresse == null)
            {
                throw new NullReferenceException("eig.Adresse");
            }
            return eigentümer.Adresse;
        }
        [NotNull]
        private static Lib.Model.Bankkonto GetGebäudeBankkonto(Database db, int gebäudeId)
        {
            BankkontenManager bankkontenManager = new BankkontenManager(db);
            // Only accounts of building type that are marked as the main account qualify; if
            // several match, Find takes the first in list order.
            Gebäudekonto gebäudekonto = new GebäudekontenManager(db).SelectByGebäude(gebäudeId, GebäudekontoTyp.Gebäude, false).Find(x => x != null && x.Hauptkonto);
            if (gebäudekonto == null)
            {
                throw new ApplicationException("Das Haupt-Gebäudekonto ist nicht definiert!");
            }
            Lib.Model.Bankkonto bankkonto = bankkontenManager.Select(gebäudekonto.BankkontoId, false);
            if (bankkonto == null)
            {
                throw new NullReferenceException(string.Format("Bankkonto mit Id={0} wurde nicht gefunden!", gebäudekonto.BankkontoId));
            }
            // An empty creditor id is rejected before validation, so the message can name the
            // account by its displayed IBAN.
            if (string.IsNullOrEmpty(bankkonto.GläubigerId))
            {
                throw new ApplicationException("Die GläubigerID bei dem Gebäudekonto mit der IBAN='" + bankkonto.IbanAnzeige + "' ist nicht ausgefüllt!");
            }
            // The validator supplies the error text, which is prefixed to show that it concerns
            // the main building account.
            if (!GläubigerValidator.IsValid(bankkonto.GläubigerId, out string error))
            {
                throw new ApplicationException("Bei dem Haupt-Gebäudekonto: " + error);
            }
            return bankkonto;
        }
    }
}
