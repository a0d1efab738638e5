/*
 * Manages meters in the Zähler table through BaseManager and adds helpers that relate meters to
 * allocation keys. Meters can be selected by building, apartment or allocation key.
 * FillVerbrauchsart copies each key's consumption type onto its meters in memory.
 * GetEichfristrelevanteSchlüssel works out which allocation keys have meters whose calibration
 * date is missing or past. Update writes a new meter's generated Id back into the model.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lib.Model;
using Lib.Annotations;
using Lib.Constants;
using Lib.DB;
using static Lib.DB.DbTools;

namespace Lib.Manager
{

    public class ZählerManager : BaseManager<Zähler>
    {

        public ZählerManager(Database db) : base(db) { }

        /// <summary>
        /// Hole alle Zähler eines Gebäudes.
        /// </summary>
        [NotNull]
        public List<Zähler> SelectByGebäude(int gebäudeId)
        {
            var sql = _getSelectSQL();
            // Each select appends a single integer filter to the base select text, so no quoting
            // is involved.
            sql = $"{sql} WHERE GebäudeId={gebäudeId}";

            return Select(sql);
        }



        /// <summary>
        /// Hole alle Zähler einer Wohnung.
        /// </summary>
        [NotNull]
        public List<Zähler> SelectByWohnung(int wohnungId)
        {
            var sql = _getSelectSQL();
            sql = $"{sql} WHERE WohnungId={wohnungId}";

            return Select(sql);
        }

        // hole alle Zähler eines Umlageschlüssels
        [NotNull]
        public List<Zähler> SelectByUmlageschlüssel(int umlageschlüsselId)
        {
            var sql = _getSelectSQL();
            sql = $"{sql} WHERE UmlageschlüsselId={umlageschlüsselId}";

            return Select(sql);
        }


        /// <summary>
        /// Baut die Verbrauchsart von der Umlage zu den Zählern.
        /// So kann man besser anzeigen welche Zähler zu einer Abrechnung gehören.
        /// </summary>
        public static void FillVerbrauchsart(List<Zähler> zählern, List<Umlageschlüssel> umlageschlüsseln)
        {

            // This is an inner join of UmlageschlüsselId against Id, so meters whose key is not in
            // the list keep their Verbrauchsart. If the key list holds the same Id twice, the
            // meter is assigned once per copy and the last one wins.
            foreach (var paar in zählern.Join(umlageschlüsseln, zähler => zähler.UmlageschlüsselId, sch => sch.Id, (zähler, sch) => new { z = zähler, umlschl = sch }))
                paar.z.Verbrauchsart = paar.umlschl.Verbrauchsart;

        }

        /// <summary>
        /// Hole alle Umlageschlüssel, zu denen Zähler ohne oder mit abgelaufener Eichfrist gehören.
        /// </summary>
        public static List<int> GetEichfristrelevanteSchlüssel([NotNull]List<Zähler> zählers)
        {

            // A meter with no expiry date counts as due, as does one whose date lies before today.
            // A date equal to today still counts as valid. Null entries are skipped.
            var zus = zählers.FindAll(x => x!=null && (x.EichfristAblauf == null || x.EichfristAblauf < System.DateTime.Today));

            // Only meters on the six consumption-based keys listed here are kept, so meters on any
            // other key never add a key to the result.
            var eichfristrelevant = zus.FindAll(x => x != null && (x.UmlageschlüsselId == UmlageschlüsselIds.HeizkostenVerbrauchseinheiten || x.UmlageschlüsselId == UmlageschlüsselIds.Stromverbrauch || x.UmlageschlüsselId == UmlageschlüsselIds.Wärmezähler
                                                                || x.UmlageschlüsselId == UmlageschlüsselIds.WasserverbrauchKalt || x.UmlageschlüsselId == UmlageschlüsselIds.WasserverbrauchWarm || x.UmlageschlüsselId == UmlageschlüsselIds.WasserverbrauchGesamt));

            // kalte Betriebskosten und kalte Betriebskosten Tiefgarage immer draufpacken zusammen mit den entsprechenden Abwasser-Ids
            if (eichfristrelevant.Exists(x => x != null && (x.UmlageschlüsselId == UmlageschlüsselIds.WasserverbrauchKalt || x.UmlageschlüsselId == UmlageschlüsselIds.WasserverbrauchWarm)))
                eichfristrelevant.Add(new Zähler { UmlageschlüsselId = UmlageschlüsselIds.WasserverbrauchGesamt });

            // The added Zähler only carries the WasserverbrauchGesamt key, and Distinct removes
            // repeats while keeping first-seen order. For example, one overdue cold water meter
            // and two overdue warm water meters give WasserverbrauchKalt, WasserverbrauchWarm and
            // WasserverbrauchGesamt, once each.
            return eichfristrelevant.Select(x=>x.UmlageschlüsselId).Distinct().ToList();

        }


        public override int Update(Zähler model)
        {
            var result = base.Update(model);
            // A nonzero result for a model marked New becomes the meter's Id; for example, a
            // return of 130 sets model.Id to 130.
            if (result != 0 && model.EditState == Enums.EditState.New) model.Id = result;
            return result;
        }

        protected override List<TabField> _GetFields()
        {
            return new List<TabField>()
            {
                new TabField(nameof(Zähler.Id), DbType.Int32, true, true, true),
                new TabField(nameof(Zähler.GebäudeId), DbType.Int32),
                new TabField(nameof(Zähler.WohnungId), DbType.Int32),
                new TabField(nameof(Zähler.UmlageschlüsselId), DbType.Int32),
                new TabField(nameof(Zähler.Art), DbType.Int32),
                new TabField(nameof(Zähler.Nummer), DbType.String ),
                new TabField(nameof(Zähler.Bezeichnung), DbType.String ),
                new TabField(nameof(Zähler.Montageort), DbType.String ),
                new TabField(nameof(Zähler.Einbaudatum), DbType.DateTime ),
                new TabField(nameof(Zähler.Anfangsstand), DbType.Double ),
                new TabField(nameof(Zähler.Umrechnungsfaktor), DbType.Double ),
                new TabField(nameof(Zähler.EichfristAblauf), DbType.DateTime ),
                new TabField(nameof(Zähler.InaktivAb), DbType.DateTime ),
                new TabField(nameof(Zähler.Bemerkung), DbType.String )
            };
        }
        protected override object[] _ItemToValues([NotNull]Zähler item)
        {

            return new object []
            {
                 item.Id,
                 item.GebäudeId,
                 item.WohnungId,
                 item.UmlageschlüsselId,
                 (int)item.Art,
                 item.Nummer,
                 item.Bezeichnung,
                 item.Montageort,
                 item.Einbaudatum,
                 item.Anfangsstand,
                 item.Umrechnungsfaktor,
                 item.EichfristAblauf,
                 item.InaktivAb,
                 item.Bemerkung,
            };
        }
        protected override Zähler _ValuesToItem([NotNull]object[] values)
        {

            var result = new Zähler();

            var i = 0;

            result.Id = GetInt(values[i++]);
            result.GebäudeId = GetInt(values[i++]);
            // WohnungId is the only nullable id here, so a meter can belong to a building without
            // an apartment. GebäudeId and UmlageschlüsselId are read as plain ints.
            result.WohnungId = GetIntNullable(values[i++]);
            result.UmlageschlüsselId = GetInt(values[i++]);
            // Art is stored as the int of ZählerArt and cast back. Anfangsstand and
            // Umrechnungsfaktor are plain doubles, while the three dates are nullable.
            result.Art = (Enums.ZählerArt)GetInt(values[i++]);
            result.Nummer = GetString(values[i++]);
            result.Bezeichnung = GetString(values[i++]);
            result.Montageort = GetString(values[i++]);
            result.Einbaudatum = GetDateTimeNullable(values[i++]);
            result.Anfangsstand = GetDouble(values[i++]);
            result.Umrechnungsfaktor = GetDouble(values[i++]);
            result.EichfristAblauf = GetDateTimeNullable(values[i++]);
            result.InaktivAb = GetDateTimeNullable(values[i++]);
            result.Bemerkung = GetString(values[i]);

            return result;

        }

        protected override string _GetTabName()
        {
            return "Zähler";
        }

    }

}
