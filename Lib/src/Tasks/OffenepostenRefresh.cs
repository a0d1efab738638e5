/*
 * Rebuilds the stored open items from bookings. DoWork prepares a Buchungshelper with master data
 * and replays every booking marked OffenePostenRelevant, in date order. It then deletes the stored
 * items of all buildings or of one building and writes back the items the replay left in a state
 * other than Unchanged. The result lists are reset on every run, so one instance can be reused.
 */
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;

namespace Lib.Tasks
{
    public class OffenepostenRefresh
    {
        private readonly Database _database;

        [NotNull]
        private readonly Buchungshelper _helper;

        public OffenepostenRefresh([NotNull] Database database)
        {
            _database = database;
            _helper = new Buchungshelper(database);
        }

        /// <summary>
        /// Gives callers the helper's in-memory items after a run.
        /// </summary>
        public List<OffenePosten> OffenenPosten => _helper.OffenePostens;

        public void DoWork(int? gebäudeId = null)
        {
            // Master data is loaded only while the helper's Mieters is null; later runs keep it
            // and only reset the result lists.
            if (HelperInitialisiert())
            {
                IniHelper();
            }
            else
            {
                _helper.Buchungen = new List<Buchung>();
                _helper.OffenePostens = new List<OffenePosten>();
            }

            DoBuchungen(gebäudeId);

            var posten = new OffenepostenManager(_database);
            // Items still Unchanged after the replay are not written back, although the delete
            // below removes the stored ones.
            var list = _helper.OffenePostens.FindAll(x => x != null && !(x.EditState == EditState.Unchanged));

            if (gebäudeId == null)
            {
                posten.DeleteAll();
            }
            else
            {
                posten.DeleteByGebäude(gebäudeId.Value);
            }

            posten.Update(list);
        }

        /// <summary>
        /// Bookings with neither owner nor tenant are skipped. The sort by Buchungsdatum applies
        /// earlier bookings before later ones.
        /// </summary>
        public void DoBuchungen(int? gebäudeId)
        {
            var bm = new BuchungenManager(_database);
            var buchungen = gebäudeId == null ? bm.Select() : bm.SelectByGebäude(gebäudeId.Value, true);
            var list = buchungen.FindAll(x => x.OffenePostenRelevant);
            foreach (var buchung in list.OrderBy(x => x.Buchungsdatum))
            {
                if (buchung.EigentümerId == null && buchung.MieterId == null)
                {
                    continue;
                }

                _helper.DoBuchung(buchung);
            }
        }

        /// <summary>
        /// Loads all tenants, owners and bank accounts, not only global accounts, plus the dunning
        /// fees.
        /// </summary>
        public void IniHelper()
        {
            var mList = new MieterManager(_database).Select();
            var eList = new EigentümerManager(_database).Select();
            _helper.Mieters = mList;
            _helper.Eigentümers = eList;
            _helper.Buchungen = new List<Buchung>();
            _helper.OffenePostens = new List<OffenePosten>();
            _helper.Bankkonten = new BankkontenManager(_database).Select();
            _helper.Mahngebühren = new MahngebührenManager(_database).SelectById();
        }

        private bool HelperInitialisiert()
        {
            return _helper.Mieters == null;
        }
    }
}
