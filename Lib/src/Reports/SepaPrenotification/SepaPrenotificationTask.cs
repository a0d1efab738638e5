/*
 * Produces one Slave row per SEPA prenotification, each paired with the manager record read from
 * the database. GetData stores the flat list through SaveData, and GetTestData reads it back or
 * throws when ReadData yields nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;

namespace Lib.Reports.SepaPrenotification
{
    public class SepaPrenotificationTask : BaseAbrechnungTask
    {
        protected override string GetFileName()
        {
            return "SepaPrenotifikation.bin";
        }

        [NotNull]
        public List<Slave> GetTestData()
        {
            var list = (List<Slave>) ReadData();
            if (list == null)
            {
                throw new ApplicationException("Bitte erst einmal den Report 'SEPA Prenotification' ausführen!");
            }
            return list;
        }
        [NotNull]
        public List<Slave> GetData([NotNull] List<Model.SepaPrenotification> prenotifications)
        {
            List<Slave> result;
            using (Database dbNeu = DatabaseFactory.CreateDatabase())
            {
                dbNeu.Open();
                result = GetData_(dbNeu, prenotifications);
                SaveData(result);
            }
            return result;
        }
        [NotNull]
        private List<Slave> GetData_(Database db, [NotNull] List<Model.SepaPrenotification> prenotifications)
        {
            // A single manager lookup is shared by every row, so all rows show the same
            // VerwalterName.
            var verwalter = new VerwalterManager(db).SelectById();
            // The input order is kept, and an empty input gives an empty list.
            return prenotifications.Select(item => new Slave(item, verwalter)).ToList();
        }
    }
}
