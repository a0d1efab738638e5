/*
 * Loads all SEPA mandates, narrows them by the print options, sorts them and wraps them as Slave
 * rows inside a single Master. GetData opens its own Database for the call, while GetData_ works
 * on a connection the caller has already opened. The filters exclude each other: the first set one
 * of MandatId, MieterId and EigentümerId wins, and the list type counts only when all three are
 * null. With SetPrintDate, the selected mandates are stamped and written back before the rows are
 * built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;

namespace Lib.Reports.Sepamandate
{
    public class SepamandateTask : BaseAbrechnungTask
    {
        [NotNull]
        public List<Master> GetData([NotNull] SepamandatDruckOptionen optionen)
        {
            List<Master> result;
            using (Database db = DatabaseFactory.CreateDatabase())
            {
                db.Open();
                result = GetData_(db, optionen);
            }
            return result;
        }
        protected override string GetFileName()
        {
            return "SepamandateTask.bin";
        }

        [NotNull]
        public List<Master> GetData_(Database db, [NotNull] SepamandatDruckOptionen optionen)
        {
            List<Master> result = new List<Master>();

            List<SepaMandat> liste = new SepamandateManager(db).Select();
            if (optionen.MandatId != null)
            {
                liste = liste.FindAll(x => x != null && x.Id == optionen.MandatId);
            }
            else if (optionen.MieterId != null)
            {
                liste = liste.FindAll(x => x?.MieterId == optionen.MieterId.Value);
            }
            else if (optionen.EigentümerId != null)
            {
                liste = liste.FindAll(x => x?.EigentümerId == optionen.EigentümerId.Value);
            }
            else if (optionen.Typ == SepamandatDruckOptionen.Listtyp.Gedruckte)
            {
                liste = liste.FindAll(x => x?.PrintDate != null);
            }
            else if (optionen.Typ == SepamandatDruckOptionen.Listtyp.NichtGecruckte)
            {
                liste = liste.FindAll(x => x == null || x.PrintDate == null);
            }
            // Nulls, which the NichtGecruckte filter can keep, are dropped here, so no Slave wraps
            // null.
            liste = liste.Where(x => x != null).OrderBy(x => x.GläubigerName).ThenBy(x => x.Kontoinhaber).ToList();
            if (optionen.SetPrintDate)
            {
                // The printed mandates get today as their print date.
                liste.ForEach(x => x.PrintDate = DateTime.Today);
                new SepamandateManager(db).Update(liste);
            }

            // With no matching mandates, the result still holds one Master with an empty Slave
            // list.
            Master master = new Master(liste.Select(sepaMandat => new Slave(sepaMandat)).ToList());

            result.Add(master);
            return result;
        }
    }
}
