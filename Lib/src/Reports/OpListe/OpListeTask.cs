/*
 * Builds the open-items list for a single building: one Master that carries the building label and
 * a row for each open item whose owner or tenant can be found. It can be limited to items that are
 * already due. The rows are sorted by flat, person, position, due date and reminder level.
 * GetTestData takes the building of the first open item and runs the normal GetData for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;

namespace Lib.Reports.OpListe
{
    public class OpListeTask : BaseAbrechnungTask
    {

        [NotNull]
        public List<Master> GetData(int gebäudeId, bool nurFällige)
        {
            using (var db = DatabaseFactory.CreateDatabase())
            {
                db.Open();

                return GetData_(db, gebäudeId, nurFällige);
            }
        }

        protected override string GetFileName()
        {
            return "OpListeTask.bin";
        }

        

        [NotNull]
        private List<Master> GetData_(Database db, int gebäudeId, bool nurFällige)
        {
            var list = new List<Master>();

            var gebäude = new GebäudenManager(db).Select(gebäudeId, false);
            // A missing building stops the report with its Id in the message instead of producing
            // an empty list.
            if (gebäude == null)
            {
                throw new NullReferenceException(string.Format("Gebäude mit Id={0} wurde nicht gefunden!", gebäudeId));
            }

            // The result always holds exactly one Master, even when it has no rows.
            var master = new Master
            {
                Bezeichnung = gebäude.BezeichnungMitNummer,
                Slave = GetSlaves(db, gebäudeId, nurFällige)
            };
            list.Add(master);

            return list;
        }

        [NotNull]
        public List<Master> GetTestData()
        {
            using (var db = DatabaseFactory.CreateDatabase())
            {
                db.Open();
                return GetTestData_(db);
            }
        }

        [NotNull]
        private List<Master> GetTestData_(Database db)
        {
            var opListe = new OffenepostenManager(db).Select();

            if (opListe.Count == 0)
            {
                throw new NullReferenceException("Es gibt keine OffenenPosten!");
            }

            // Uses whichever item comes first in the order that Select returns.
            var gebäudeId = opListe[0].GebäudeId;

            // Calls the public GetData, which opens a second database while the one from
            // GetTestData is still open.
            return GetData(gebäudeId, false);
        }

        private List<Slave> GetSlaves(Database db, int gebäudeId, bool nurFällige)
        {
            var list = new List<Slave>();

            //offene Posten des aktuellen Gebäudes
            List<OffenePosten> opListe = new OffenepostenManager(db).SelectByGebäude(gebäudeId);
            if (nurFällige)
            {
                // Compares against midnight today, so an item due today at 00:00 is kept, while
                // one stamped later today is excluded.
                opListe = opListe.FindAll(x => x != null && x.FälligAm <= DateTime.Today);
            }

            //Mieter des aktuellen Gebäudes
            var mieterManager = new MieterManager(db);
            List<Mieter> mieterList = mieterManager.SelectByGebäude(gebäudeId);
            mieterManager.KomplettiereAdressen(mieterList, false);

            //Eigentümer des aktuellen Gebäudes
            var eigentümerManager = new EigentümerManager(db);
            List<Eigentümer> eigentümerList = eigentümerManager.SelectByGebäude(gebäudeId);
            eigentümerManager.KomplettiereAdressen(eigentümerList, false);

            //Wohnungen
            List<Model.Wohnung> wohnungenList = new WohnungenManager(db).SelectByGebäude(gebäudeId, false);

            foreach (OffenePosten op in opListe)
            {
                // Open items whose person cannot be resolved are skipped without any error.
                IPerson? person = GetPerson(op, mieterList, eigentümerList);
                if (person != null)
                {
                    //Wohnung von Person holen
                    Model.Wohnung? wohnung = wohnungenList.Find(x => x != null && x.Id == person.WohnungId);

                    //Slave erstellen
                    var slave = new Slave(op) { Wohnungsbezeichnung = wohnung?.BezeichnungMitNummer, Personbezeichnung = person.BezeichnungOhneDatum };
                    list.Add(slave);
                }
            }

            // Null keys sort first in every stage; Position is computed from the open item each
            // time it is read.
            list = list.OrderBy(x => x?.Wohnungsbezeichnung).ThenBy(x => x?.Personbezeichnung).ThenBy(x => x?.Position).ThenBy(x => x?.FälligAm).ThenBy(x => x?.Mahnstufe).ToList();

            return list;
        }

        /// <summary>
        /// When EigentümerId is set, only owners are searched, and there is no fallback to
        /// MieterId; e.g. EigentümerId 4 missing from the owner list returns null even if the
        /// tenant exists.
        /// </summary>
        private IPerson? GetPerson([NotNull] OffenePosten op, [NotNull] List<Mieter> mieters, [NotNull] List<Eigentümer> eigentümers)
        {
            if (op.EigentümerId is { })
            {
                //Eigentümer
                IPerson? eigentümer = eigentümers.Find(x => x?.Id == op.EigentümerId);
                if (eigentümer != null)
                {
                    return eigentümer;
                }
            }
            else
            {
                //Mieter
                IPerson? mieter = mieters.Find(x => x?.Id == op.MieterId);
                if (mieter != null)
                {
                    return mieter;
                }
            }
            return null;
        }
    }
}
