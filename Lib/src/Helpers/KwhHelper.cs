/*
 * Collects the data for one building and one billing period: the tenants and owners whose date
 * range overlaps the period, and all meters and meter readings of the building. Everything is
 * loaded once in the constructor, in that order, and exposed through get-only list properties, so
 * a KwhHelper is a snapshot and does not see later database changes.
 */
using System.Collections.Generic;
using Lib.DB;
using Lib.Manager;
using Lib.Model;

namespace Lib.Helpers {
    public class KwhHelper {
        private readonly Database _database;
        private readonly Gebäude _gebäude;
        private readonly Periode _periode;

        /// <summary>
        /// The Periode is used here only to filter tenants and owners. Meters and readings are
        /// loaded for the whole building, with no date filter.
        /// </summary>
        public KwhHelper(Database database, Gebäude gebäude, Periode periode) {
            _database = database;
            _gebäude = gebäude;
            _periode = periode;
            Mieters = GetMieters(periode);
            Eigentümers = GetEigentümers(periode);
            Zählern = new ZählerManager(_database).SelectByGebäude(gebäude.Id);
            Zählerstände = new ZählerständeManager(database).SelectByGebäude(gebäude.Id);
            new ZählerverbrauchHelper(Zählern, Zählerstände, _gebäude.BenutzeGlobalWmz, false);
        }

        public List<Mieter> Mieters { get; }

        public List<Eigentümer> Eigentümers { get; }

        public List<Zähler> Zählern { get; }

        public List<Zählerstand> Zählerstände { get; }

        private List<Mieter> GetMieters(Periode periode) {
            // The overlap test is inclusive at both ends. A tenancy ending exactly on periode.Von
            // counts, and so does one starting exactly on periode.Bis. Null entries returned by
            // the manager are dropped.
            return new MieterManager(_database).SelectByGebäude(_gebäude.Id).FindAll(x => x != null && x.Von <= periode.Bis && x.Bis >= periode.Von);
        }

        private List<Eigentümer> GetEigentümers(Periode periode) {
            // Owners are filtered with the same inclusive overlap rule as tenants.
            return new EigentümerManager(_database).SelectByGebäude(_gebäude.Id).FindAll(x => x != null && x.Von <= periode.Bis && x.Bis >= periode.Von);
        }

    }
}
