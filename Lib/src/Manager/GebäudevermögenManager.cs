/*
 * Stores asset entries of a building (Gebäudevermögen) in the table of the same name and selects
 * them per building. Each entry carries a Vermögentyp, written as its integer value and cast back
 * when read, alongside an amount, a date and free-text fields. All of these are mapped by position
 * in the column order of _GetFields.
 */
using System.Collections.Generic;
using System.Data;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Model;

namespace Lib.Manager
{
    public class GebäudevermögenManager : BaseManager<Gebäudevermögen>
    {
        public GebäudevermögenManager(Database db) : base(db) {}

        /// <summary>
        /// Appends a filter to the base select; for gebäudeId 3 it adds WHERE GebäudeId=3, so only
        /// rows of that building come back.
        /// </summary>
        [NotNull] public List<Gebäudevermögen> SelectByGebäude(int gebäudeId)
        {
            var sql = _getSelectSQL();
            sql = string.Format("{0} WHERE GebäudeId={1}", sql, gebäudeId);
            return Select(sql);
        }

        protected override List<TabField> _GetFields()
        {
            return new List<TabField>
            {
                new TabField("Id", DbType.Int32, true, true),
                new TabField("GebäudeId", DbType.Int32),
                new TabField("Typ", DbType.Int32),
                new TabField("Bezeichnung", DbType.String),
                new TabField("Betrag", DbType.Double),
                new TabField("Datum", DbType.DateTime),
                new TabField("Bemerkung", DbType.String)
            };
        }

        protected override object[] _ItemToValues([NotNull] Gebäudevermögen item)
        {
            return new object[]
            {
                item.Id, item.GebäudeId, (int) item.Typ, item.Bezeichnung, item.Betrag, item.Datum, item.Bemerkung
            };
        }

        protected override Gebäudevermögen _ValuesToItem([NotNull] object[] values)
        {
            var tmp = new Gebäudevermögen();
            var i = 0;
            tmp.Id = DbTools.GetInt(values[i++]);
            tmp.GebäudeId = DbTools.GetInt(values[i++]);
            // The cast accepts any stored integer, so a number with no matching Vermögentyp member
            // still becomes a Typ value without error.
            tmp.Typ = (Vermögentyp) DbTools.GetInt(values[i++]);
            tmp.Bezeichnung = DbTools.GetString(values[i++]);
            tmp.Betrag = DbTools.GetDouble(values[i++]);
            tmp.Datum = DbTools.GetDateTime(values[i++]);
            tmp.Bemerkung = DbTools.GetString(values[i]);
            return tmp;
        }

        protected override string _GetTabName()
        {
            return "Gebäudevermögen";
        }
    }
}
