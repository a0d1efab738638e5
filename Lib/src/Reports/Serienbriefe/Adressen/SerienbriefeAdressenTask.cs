/*
 * Builds one mail-merge record for each non-null address. GetData opens a database that stays open
 * only while the records are built. GetData_ completes the salutations on the given addresses in
 * place and loads the manager and the manager's bank account once. It then picks a bank account
 * for each address. GetTestData builds a single record from test data without a database.
 */
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;

namespace Lib.Reports.Serienbriefe.Adressen
{
    using Adresse = Lib.Model.Adresse;

    public static class SerienbriefeAdressenTask
    {
        public static List<Slave> GetData([NotNull] List<Adresse> adressen)
        {
            List<Slave> result;

            using (Database db = DatabaseFactory.CreateDatabase())
            {
                db.Open();
                result = GetData_(db, adressen);
            }

            return result;
        }

        private static List<Slave> GetData_(Database db, [NotNull] List<Adresse> adressen)
        {
            var retList = new List<Slave>();

            var bankMan = new BankkontenManager(db);
            var aMan = new AdressenManager(db);

            aMan.KomplettiereAnreden(adressen);
            var verwalter = new VerwalterManager(db).SelectById();
            var bkVerwalter = new BankkontenManager(db).SelectVerwalterBankkonto();

            foreach (var adr in adressen.Where(x => x != null))
            {
                // Main accounts sort first: true before false before null, with ties kept in the
                // order returned.
                var bks = bankMan.SelectByAdresse(adr.Id).OrderByDescending(x => x?.IstHauptkonto).ToList();
                // Addresses without any account get an empty Bankkonto, so they still produce a
                // record.
                var bk = bks.Count > 0 ? bks[0] : new Lib.Model.Bankkonto();
                retList.Add(new Slave(adr, bk, verwalter, bkVerwalter));
            }

            return retList;
        }

        public static List<Slave> GetTestData()
        {
            var retList = new List<Slave>();

            var adr = TestdataHelper.GetAdresse();
            var bk = TestdataHelper.GetBankkonto1();

            var verwalter = TestdataHelper.GetVerwalter();
            var bkVerwalter = TestdataHelper.GetBankkontoVerwalter();

            var slave = new Slave(adr, bk, verwalter, bkVerwalter);
            retList.Add(slave);
            return retList;
        }
    }
}
