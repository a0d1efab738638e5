/*
 * Builds the expense journal grouped by building. GetData opens a database and delegates to
 * GetData_. GetData_ takes either the one building named in the parameters or the sorted active
 * buildings. For each building it loads the period's bookings that carry an Umlagekonto id,
 * matches them to Umlagekonto records through getSlaves, and emits one Master when at least one
 * row remains. The currency is read once from the system data and copied into every Master.
 */
namespace Lib.Reports.Ausgabenjournal
{
    using System.Collections.Generic;
    using System.Linq;

    using Lib.Annotations;
    using Lib.DB;
    using Lib.Manager;
    using Lib.Parameters;
    using Lib.Reports.Ausgabenjournal;

    public class AusgabenjournalTask : BaseAbrechnungTask
    {
        [NotNull]
        public List<Master> GetData([NotNull] DruckAusgabenParameter par)
        {
            List<Master> result;
            using (var db = DatabaseFactory.CreateDatabase())
            {
                db.Open();
                result = this.GetData_(db, par);
            }

            return result;
        }

        protected override string GetFileName()
        {
            return "AusgabenjournalTask.bin";
        }

        [NotNull]
        public List<Master> GetData_(Database db, [NotNull] DruckAusgabenParameter par)
        {
            var bManager = new BuchungenManager(db);
            var gManager = new GebäudenManager(db);
            // With GebäudeId set, only that building is reported. Otherwise SelectSortiertAktive
            // supplies the list, and its order becomes the order of the Masters.
            var gebäudeList = par.GebäudeId.HasValue ? new List<Lib.Model.Gebäude> { gManager.Select(par.GebäudeId.Value, false) } : gManager.SelectSortiertAktive();
           
            var systemdata = new SystemdataManager(db).SelectById();

            var res = new List<Master>();
            foreach (var gebäude in gebäudeList)
            {
                // Bookings without an UmlagekontoId are dropped here, since getSlaves could not
                // match them to an account.
                var b = bManager.SelectByGebäude(gebäude.Id, par.Periode, par.StornosAusblenden, par.NachBuchungsdatum).FindAll(x => x?.UmlagekontoId != null);
                // Umlagekonten given in the parameters replace the per-building lookup and are
                // reused for every building. The GebäudeId filter on the next line then keeps only
                // rows whose account belongs to the current building.
                var ul = par.Umlagekonten ?? new UmlagekontenManager(db).SelectByGebäude(gebäude.Id);
               
                var slaves = this.getSlaves(b, ul).FindAll(x => x?.Umlagekonto.GebäudeId == gebäude.Id);

                // A building without matching rows produces no Master, so the result can be an
                // empty list.
                if (slaves.Count <= 0)
                {
                    continue;
                }

                var m = new Master
                            {
                                Nummer = gebäude.Nummer, 
                                Bezeichnung = gebäude.Bezeichnung, 
                                Währung = systemdata.Währung,
                                Slave = slaves.FindAll(x => x?.Umlagekonto.GebäudeId == gebäude.Id)
                            };

                res.Add(m);
            }

            return res;
        }

        [NotNull]
        private List<Slave> getSlaves([NotNull] List<Lib.Model.Buchung> buchungen, [NotNull] List<Lib.Model.Umlagekonto> umlagekonten)
        {
            List<Slave> res = new List<Slave>();
            foreach (var buchung in buchungen.Where(x => x != null))
            {
                // A booking whose Umlagekonto is not in the list is skipped without any error.
                var umlagekonto = umlagekonten.Find(x => x?.Id == buchung.UmlagekontoId);
                if (umlagekonto == null)
                {
                    continue;
                }

                var slave = new Slave(new Umlagekonto(umlagekonto), new Buchung(buchung));
                res.Add(slave);
            }

            // Rows are ordered by account Nummer, then account Bezeichnung, then Buchungsdatum.
            // For example, two bookings on the same account appear oldest first.
            res = res.OrderBy(x => x?.Umlagekonto.Nummer).ThenBy(x => x?.Umlagekonto.Bezeichnung).ThenBy(x => x?.Buchung.Buchungsdatum).ToList();
            return res;
        }
    }
}
