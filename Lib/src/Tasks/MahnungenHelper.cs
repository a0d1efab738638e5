/*
 * Raises the dunning level of overdue open items. LoadData must run first, because it fills the
 * shared lists of items, tenants and owners and the fee settings. MahnungenAufNächsteStufeSetzen
 * then changes the loaded items in memory. SaveData writes back the items that GetChanges reports
 * as edited.
 */
using System;
using System.Collections.Generic;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;

namespace Lib.Tasks
{
    public class MahnungenHelper
    {
        private readonly Database _database;

        public MahnungenHelper(Database database)
        {
            _database = database;
        }

        private List<Mieter> _mieters;
        private List<Eigentümer> _eigentümers;
        private List<OffenePosten> _offenePostens;
        private Mahngebühren _mahngebühren;

        public void LoadData(int? gebäudeId, bool mieter, bool eigentümer)
        {
            var mieterManager = new MieterManager(_database);
            var eigentümerManager = new EigentümerManager(_database);
            var offenepostenManager = new OffenepostenManager(_database);

            _mieters = new List<Mieter>();
            _eigentümers = new List<Eigentümer>();

            // Without a gebäudeId all items are loaded. Tenant and owner lists stay empty unless
            // their flag is set, which later excludes the items that belong to them.
            if (gebäudeId == null)
            {
                _offenePostens = offenepostenManager.Select();
                if (mieter)
                {
                    _mieters = mieterManager.Select();
                }

                if (eigentümer)
                {
                    _eigentümers = eigentümerManager.Select();
                }
            }
            else
            {
                _offenePostens = offenepostenManager.SelectByGebäude(gebäudeId.Value);
                if (mieter)
                {
                    _mieters = mieterManager.SelectByGebäude(gebäudeId.Value);
                }

                if (eigentümer)
                {
                    _eigentümers = eigentümerManager.SelectByGebäude(gebäudeId.Value);
                }
            }

            // Only items due by today, with a positive amount and below level 3, remain, so a run
            // raises an item to level 3 at most. Tenants need Mahnwesen and no Leerstand; owners
            // need Mahnwesen.
            _offenePostens = _offenePostens.FindAll(x => x != null && x.FälligAm <= DateTime.Today && x.Betrag > 0 && x.Mahnstufe < 3);
            _mieters = _mieters.FindAll(x => x is { Mahnwesen: true, Leerstand: false });
            _eigentümers = _eigentümers.FindAll(x => x is { Mahnwesen: true });
            _mahngebühren = new MahngebührenManager(_database).SelectById();
        }

        public void MahnungenAufNächsteStufeSetzen()
        {
            foreach (var posten in _offenePostens)
            {
                // An item is raised if its owner, or failing that its tenant, is among the
                // filtered people. Items with neither are skipped.
                if (posten.EigentümerId == null || !_eigentümers.Exists(x => x != null && x.Id == posten.EigentümerId) )
                {
                    if (posten.MieterId == null || !_mieters.Exists(x => x != null && x.Id == posten.MieterId))
                    {
                        continue;
                    }
                }
                posten.Mahnstufe += 1;
                // Reaching level 1 pushes Mahndatum by Tage2 days, and reaching levels 2 and 3
                // pushes it by Tage3. Example: level 0 becomes 1 with Tage2 added, and level 1
                // becomes 2 with Tage3 added.
                posten.Mahndatum = posten.Mahndatum.AddDays(posten.Mahnstufe == 1 ? _mahngebühren.Tage2 : _mahngebühren.Tage3);
            }
        }
        /// <summary>
        /// Mahnungen werden in der DB gespeichert
        /// </summary>
        /// <returns>false wenn keine zu speichernde Mahnung exisitiert, damit wird der Mahnungsversand unterbrochen</returns>
        public bool SaveData()
        {
            var result = false;
            var changes = GetChanges();
            if (changes.Count > 0)
            {
                new OffenepostenManager(_database).Update(changes);
                result = true;
            }

            return result;
        }

        [NotNull]
        public List<OffenePosten> GetChanges()
        {
            // Items whose EditState is Unchanged are neither returned nor saved.
            return _offenePostens.FindAll(x => x != null && (x.EditState != EditState.Unchanged));
        }
    }
}
