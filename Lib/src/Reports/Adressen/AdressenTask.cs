/*
 * Builds the rows for the address report. GetData opens a database and hands it to GetData_.
 * GetData_ loads every address sorted by Bezeichnung, or only the one with the given id, then
 * completes salutations and roles. It pairs each address with up to two bank accounts and a status
 * text from GetStatus. All rows go into a single Master, so the caller always receives a
 * one-element list.
 */
namespace Lib.Reports.Adressen
{
    using System.Collections.Generic;
    using System.Linq;

    using Lib.Annotations;
    using Lib.DB;
    using Lib.Helpers;
    using Lib.Manager;
    using Lib.Model;

    public class AdressenTask : BaseAbrechnungTask
    {
        [NotNull]
        public List<Master> GetData(int? adresseId)
        {
            List<Master> result;
            // The database is disposed at the end of the block, so GetData_ must do all its reads
            // before it returns.
            using (var db = DatabaseFactory.CreateDatabase())
            {
                db.Open();
                result = this.GetData_(db, adresseId);
            }

            return result;
        }

        protected override string GetFileName()
        {
            return "AdressenTask.bin";
        }

        [NotNull]
        public List<Master> GetData_(Database db, int? adresseId)
        {
            var slaves = new List<Slave>();
            var mieterAdressen = new MieteradressenManager(db).Select();
            var eigAdressen = new EigentümeradressenManager(db).Select();
            var aManager = new AdressenManager(db);
            // Sorting comes before the id filter, so a single-address run is the same sorted list
            // narrowed to matching ids. An unknown id leaves the list empty, and the report gets
            // one Master with no rows.
            var adressen = aManager.Select().OrderBy(x => x?.Bezeichnung).ToList();
            if (adresseId.HasValue)
            {
                adressen = adressen.FindAll(x => x?.Id == adresseId);
            }
            
            // Salutations and roles are completed after filtering, so only the addresses that are
            // returned get processed.
            aManager.KomplettiereAnreden(adressen);
            AdresseHelper.FillRollen(db, adressen);
            var bkManager = new BankkontenManager(db);
            foreach (Adresse adresse in adressen)
            {
                List<Lib.Model.Bankkonto> bankkontos = bkManager.SelectByAdresse(adresse.Id);
                // Missing accounts are replaced by empty Bankkonto objects, so Slave never
                // receives null. An address with one account gets that account plus an empty
                // second one, and any accounts after the second are ignored.
                var bankkonto1 = bankkontos.Count > 0 ? bankkontos[0] : new Lib.Model.Bankkonto();
                var bankkonto2 = bankkontos.Count > 1 ? bankkontos[1] : new Lib.Model.Bankkonto();

                var slave = new Slave(adresse, bankkonto1, bankkonto2);
                slave.Status = this.GetStatus(adresse, mieterAdressen, eigAdressen);
                slaves.Add(slave);
            }

            var res = new List<Master> { new Master { Slave = slaves } };
            return res;
        }

        private string GetStatus([NotNull] Adresse adresse, [NotNull] List<MieterAdresse> mieterAdressen, [NotNull] List<EigentümerAdresse> eigAdressen)
        {
            // The status checks whether the address id appears among the Mieter or Eigentümer
            // addresses. For example, an address in both lists yields "Mieter/Eigentümer", one
            // only in the owner list yields "Eigentümer", and one in neither yields the empty
            // string.
            string status = "";

            bool szMieter = mieterAdressen.Exists(x => x?.AdresseId == adresse.Id);
            bool szEigentümer = eigAdressen.Exists(x => x?.AdresseId == adresse.Id);
            if (szMieter)
            {
                status = "Mieter";
            }

            if (szEigentümer)
            {
                // The separator is added only when "Mieter" is already set.
                status += string.IsNullOrEmpty(status) ? "" : "/";
                status += "Eigentümer";
            }

            return status;
        }
    }
}
