/*
 * Builds the data for the consent report: a single Master whose Slave list holds one entry per
 * address, each paired with the same manager and bank account data. GetData opens a database,
 * builds the list through GetData_ and stores it with SaveData. GetTestData returns the stored
 * list or throws when nothing is stored. An empty address list still yields one Master, with no
 * entries.
 */
using System;
using System.Collections.Generic;
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;

namespace Lib.Reports.Datenschutz.Einwilligung
{
    public class EinwilligungTask : BaseAbrechnungTask
    {
        protected override string GetFileName() => "Einwilligung.bin";

        [NotNull]
        public List<Master> GetData([NotNull] List<Lib.Model.Adresse> adressen)
        {
            List<Master> masters;
            using (var db = DatabaseFactory.CreateDatabase())
            {
                db.Open();
                masters = GetData_(db, adressen);
                SaveData(masters);
            }
            return masters;
        }

        [NotNull]
        public List<Master> GetTestData()
        {
            var daten = (List<Master>)ReadData();
            if (daten == null)
                throw new ApplicationException("Bitte erst einmal den Report 'Einwilligung' ausführen!");
            return daten;
        }

        [NotNull]
        private List<Master> GetData_([NotNull] Database db, [NotNull] List<Lib.Model.Adresse> adressen)
        {
            var slaves = new List<Slave>();
            // The Master holds the same list object that the loop below fills.
            var master = new Master { Slave = slaves };
            var listOfMaster = new List<Master> { master };
            var verwalter = new VerwalterManager(db).SelectById();
            var bankkonto = new BankkontenManager(db).SelectVerwalterBankkonto();
            var verwaltter = new Verwalter(verwalter, bankkonto);

            new AdressenManager(db).KomplettiereAnreden(adressen);

            // Each address gets an entry, in input order. Unlike the Auskunft task, this loop
            // applies no null check or filtering.
            foreach (var adresse in adressen)
                slaves.Add(new Slave(adresse, verwaltter));

            return listOfMaster;
        }
    }
}
