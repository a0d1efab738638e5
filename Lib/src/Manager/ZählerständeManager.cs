/*
 * Stores meter readings (Zählerstand) in the Zählerstände table and selects them per meter or,
 * through a join with the Zähler table, per building. Update is overridden to copy a nonzero
 * result of the base Update into the Id of a new reading.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lib.Annotations;
using Lib.DB;
using Lib.Model;

namespace Lib.Manager
{
    public class ZählerständeManager : BaseManager<Zählerstand>
    {
        public ZählerständeManager(Database db) : base(db) {}

        /// <summary>
        /// Cuts the base select before its FROM and keeps the column list. It qualifies Id and
        /// Bemerkung with the table name so they resolve to Zählerstände in the join, then adds the
        /// join and a filter on the meter's building. For example, gebäudeId 4 ends in FROM Zähler
        /// INNER JOIN Zählerstände ON Zähler.Id = Zählerstände.ZählerId WHERE Zähler.GebäudeId=4.
        /// </summary>
        [NotNull] public List<Zählerstand> SelectByGebäude(int gebäudeId)
        {
            var sql = _getSelectSQL();
            // If the select text had no FROM, IndexOf would return -1 and Substring would throw.
            var pos1 = sql.IndexOf("FROM", StringComparison.Ordinal);
            sql = sql.Substring(0, pos1);
            // Only an Id preceded by a space is prefixed, so ZählerId stays as it is.
            sql = sql.Replace(" Id", " " + _GetTabName() + ".Id");
            sql = sql.Replace("Bemerkung", _GetTabName() + ".Bemerkung");

            var part2 = string.Format("FROM Zähler INNER JOIN {0} ON Zähler.Id = {0}.ZählerId", _GetTabName());
            var part3 = string.Format("WHERE Zähler.GebäudeId={0}", gebäudeId);

            sql += " " + part2 + " " + part3;
            return Select(sql);
        }

        [NotNull] public List<Zählerstand> SelectByZähler(int zählerId)
        {
            var sql = _getSelectSQL();
            sql = string.Format("{0} WHERE ZählerId={1}", sql, zählerId);
            return Select(sql);
        }

        public override int Update(Zählerstand model)
        {
            var result = base.Update(model);		   // ist ein Anlegevorgang erfolgreich, so wird dieser von einer 
            // A zero result, or a reading that is not new, leaves Id untouched.
            if (result != 0 && model.EditState == Enums.EditState.New)   // Id zurückgegeben deshalb setzen wir sie auch im Objekt
            {																
                model.Id = result;						// für weitere Arbeiten mit dem Datensatz
            }
            return result;
        }

        protected override List<TabField> _GetFields()
        {
            return new List<TabField>
            {
                new TabField("Id", DbType.Int32, true, true),
                new TabField("ZählerId", DbType.Int32),
                new TabField("Stichtag", DbType.DateTime),
                new TabField("Ablesedatum", DbType.DateTime),
                new TabField("Stand", DbType.Double),
                new TabField("Resettet", DbType.Boolean),
                new TabField("Bemerkung", DbType.String)
            };
        }

        protected override object[] _ItemToValues([NotNull] Zählerstand item)
        {
            return new object[]
            {
                item.Id, item.ZählerId, item.Stichtag, item.Ablesedatum, item.Stand, item.MitReset, item.Bemerkung
            };
        }

        protected override Zählerstand _ValuesToItem([NotNull] object[] values)
        {
            var tmp = new Zählerstand();
            var i = 0;
            tmp.Id = DbTools.GetInt(values[i++]);
            tmp.ZählerId = DbTools.GetInt(values[i++]);
            tmp.Stichtag = DbTools.GetDateTime(values[i++]);
            tmp.Ablesedatum = DbTools.GetDateTimeNullable(values[i++]);
            tmp.Stand = DbTools.GetDouble(values[i++]);
            tmp.MitReset = DbTools.GetBoolean(values[i++]);
            tmp.Bemerkung = DbTools.GetString(values[i]);
            return tmp;
        }

        protected override string _GetTabName()
        {
            return "Zählerstände";
        }
    }
}
