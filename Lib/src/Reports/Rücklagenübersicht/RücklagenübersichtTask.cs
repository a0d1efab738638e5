/*
 * Turns a RücklageÜbersicht into a single-master list for the reserves overview. GetData_ wraps
 * each entry in a Slave, orders the rows by Typ and attaches them to one Master built from the
 * building and its total area. GetData stores the list through SaveData, and GetTestData reads it
 * back or throws when ReadData yields nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Abrechnung;
using Lib.Annotations;
using Lib.Model;

namespace Lib.Reports.Rücklagenübersicht
{
    public class RücklagenübersichtTask : BaseAbrechnungTask
    {
        [NotNull]
        public List<Master> GetData([NotNull] RücklageÜbersicht abr)
        {
            var result = GetData_(abr);
            SaveData(result);
            return result;
        }
        [NotNull]
        public List<Master> GetTestData()
        {
            var list = (List<Master>) ReadData();
            if (list == null)
            {
                throw new ApplicationException("Bitte erst einmal die Rücklagenübersicht-Report durchführen!");
            }
            return list;
        }
        [NotNull]
        private List<Master> GetData_([NotNull] RücklageÜbersicht abr)
        {
            var masters = new List<Master>();
            var daten = abr.Daten;
            // No entries yields an empty list, not a master without rows.
            if (daten.Count == 0)
            {
                return masters;
            }
            // Sums every unit's area over the overview's own period.
            var flächeGesamt = abr.Wohnungen.Sum(x => x.GetFläche(abr.Periode));
            var gebäude = new Gebäude(abr.Gebäude, flächeGesamt);
            var master = new Master(gebäude);
            var slaves = new List<Slave>();
            foreach (RücklageReport report in daten)
            {
                var slave = new Slave(report);
                slaves.Add(slave);
            }
            // OrderBy is stable, so entries with the same Typ keep their order from Daten.
            slaves = slaves.OrderBy(x => x?.Typ).ToList();
            master.Slave = slaves;
            masters.Add(master);
            return masters;
        }

        protected override string GetFileName()
        {
            return "Rücklagenübersicht.bin";
        }
    }
}
