/*
 * Finds the tenants and owners linked to an address who are active on a given day, then fills in
 * their apartment data. The link tables supply the distinct person ids, the person managers load
 * those records, and the Periode check keeps only the people whose period contains the date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;

namespace Lib.ViewModels.frmAdresse
{
    public class AdressHelper
    {
        private readonly Database _database;

        public AdressHelper(Database database)
        {
            _database = database;
        }

        [NotNull]
        public MieterUndEigentümer GetMieterUndEigentümer(int adresseId, DateTime? datum)
        {
            // A null date means today.
            var myDatum     = datum ?? DateTime.Today;
            var mieters     = GetAktuelleMieters(adresseId, myDatum);
            var eigentümers = GetAktuelleEigentümers(adresseId, myDatum);

            // Both lists go through one WohnungenManager after filtering, so only active people
            // get apartment data loaded.
            var wm = new WohnungenManager(_database);
            wm.FillWohnungen(mieters);
            wm.FillWohnungen(eigentümers);

            return new MieterUndEigentümer(mieters, eigentümers);
        }

        [NotNull]
        private List<Mieter> GetAktuelleMieters(int adresseId, DateTime? datum)
        {
            var myDatum  = datum ?? DateTime.Today;
            // Distinct prevents loading the same tenant twice when an address is linked more than
            // once.
            var mieterId = new MieteradressenManager(_database).SelectByAdresse(adresseId).Where(x => x != null).Select(x => x.MieterId).Distinct().ToList();

            return new MieterManager(_database).SelectByIdList(mieterId, null).FindAll(x => x           != null
                                                                                            && x.Periode.IstInPeriode(myDatum));
        }

        [NotNull]
        private List<Eigentümer> GetAktuelleEigentümers(int adresseId, DateTime? datum)
        {
            var myDatum       = datum ?? DateTime.Today;
            var eigentümerId = new EigentümeradressenManager(_database).SelectByAdresse(adresseId).Where(x => x != null)
                                                                       .Select(x => x.EigentümerId).Distinct().ToList();

            // Null records from the id lookup are dropped before the period test, which would
            // otherwise throw on them.
            return new EigentümerManager(_database).SelectByIdList(eigentümerId, false).FindAll(x => x != null && x.Periode.IstInPeriode(myDatum));
        }
    }
}
