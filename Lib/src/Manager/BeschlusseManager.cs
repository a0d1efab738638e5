/*
 * Maps building resolutions between the Beschluss model and the Beschlüsse table for the generic
 * BaseManager. The base class is given a column list, a conversion from an item to an ordered
 * value array and back, and the table name. SelectByGebäude extends the base select text with a
 * filter on the building id. The lists in _GetFields, _ItemToValues and _ValuesToItem line up by
 * position. A column added, removed or moved in one of them has to be changed at the same index in
 * the other two.
 */
using System.Collections.Generic;
using System.Data;
using Lib.Model;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums.Beschluss;
using static Lib.DB.DbTools;

namespace Lib.Manager
{

    public class BeschlusseManager : BaseManager<Beschluss>
    {

        public BeschlusseManager(Database db) : base(db) { }

        [NotNull]
        public List<Beschluss> SelectByGebäude(int gebäudeId)
        {
            // Appends the building filter to the base select text. gebäudeId is an int, so the
            // value goes into the SQL without quoting.
            var sql = _getSelectSQL();
            sql = $"{sql} WHERE GebäudeId={gebäudeId}";

            return Select(sql);
        }

        /// <summary>
        /// Three columns are named by string because their names differ from the properties: TypNr
        /// for Typ, ZustandNr for Zustand and Worlaut for Wortlaut. Typ and Zustand are stored as
        /// their enum int values.
        /// </summary>
        protected override List<TabField> _GetFields()
        {
            return new List<TabField>
            {
                new TabField(nameof(Beschluss.Id), DbType.Int32, true, true, true),
                new TabField(nameof(Beschluss.GebäudeId), DbType.Int32),
                new TabField(nameof(Beschluss.Nummer), DbType.Int32),
                new TabField("TypNr", DbType.Int32 ),
                new TabField("ZustandNr", DbType.Int32 ),
                new TabField(nameof(Beschluss.Tagungsordnungspunkt), DbType.Int32 ),
                new TabField(nameof(Beschluss.Kurzbeschreibung), DbType.String ),
                new TabField(nameof(Beschluss.Ort), DbType.String ),
                new TabField("Worlaut", DbType.String ),
                new TabField(nameof(Beschluss.Bemerkung), DbType.String ),
                new TabField(nameof(Beschluss.Verwalter), DbType.String ),
                new TabField(nameof(Beschluss.Gerichtsort), DbType.String ),
                new TabField(nameof(Beschluss.Aktenzeichen), DbType.String ),
                new TabField(nameof(Beschluss.Parteien), DbType.String ),
                new TabField(nameof(Beschluss.Datum), DbType.DateTime ),
                new TabField(nameof(Beschluss.UrteilVom), DbType.DateTime ),
                new TabField(nameof(Beschluss.ZugestelltAm), DbType.DateTime ),
                new TabField(nameof(Beschluss.EintragungAm), DbType.DateTime )
            };
        }
        protected override object[] _ItemToValues([NotNull]Beschluss item)
        {

            return new object[]
            {
                item.Id,
                item.GebäudeId,
                item.Nummer,
                (int)item.Typ,
                (int)item.Zustand,
                item.Tagungsordnungspunkt,
                item.Kurzbeschreibung,
                item.Ort,
                item.Wortlaut,
                item.Bemerkung,
                item.Verwalter,
                item.Gerichtsort,
                item.Aktenzeichen,
                item.Parteien,
                item.Datum,
                item.UrteilVom,
                item.ZugestelltAm,
                item.EintragungAm
            };
        }
        protected override Beschluss _ValuesToItem([NotNull]object[] values)
        {

            var result = new Beschluss();

            var i = 0;

            result.Id = GetInt(values[i++]);
            result.GebäudeId = GetInt(values[i++]);
            result.Nummer = GetInt(values[i++]);
            result.Typ = (Beschlusstypen)GetInt(values[i++]);
            result.Zustand = (Zustände)GetInt(values[i++]);
            // Tagungsordnungspunkt and the four dates are read with the nullable helpers, so they
            // can come back as null instead of a plain value.
            result.Tagungsordnungspunkt = GetIntNullable(values[i++]);
            result.Kurzbeschreibung = GetString(values[i++]);
            result.Ort = GetString(values[i++]);
            result.Wortlaut = GetString(values[i++]);
            result.Bemerkung = GetString(values[i++]);
            result.Verwalter = GetString(values[i++]);
            result.Gerichtsort = GetString(values[i++]);
            result.Aktenzeichen = GetString(values[i++]);
            result.Parteien = GetString(values[i++]);
            result.Datum = GetDateTimeNullable(values[i++]);
            result.UrteilVom = GetDateTimeNullable(values[i++]);
            result.ZugestelltAm = GetDateTimeNullable(values[i++]);
            // The last read uses i without incrementing, as this is the eighteenth and final
            // column.
            result.EintragungAm = GetDateTimeNullable(values[i]);

            return result;

        }

        protected override string _GetTabName()
        {
            return "Beschlüsse";
        }
    }

}
