/*
 * Maps the Vorgänge table to Vorgang objects through BaseManager and lists all entries of one
 * building. A Vorgang carries a VorgangsartId and a GebäudeId read as plain ints, and a nullable
 * WohnungId, MieterId and EigentümerId. It also has nullable due and done dates, a priority and an
 * IstTermin flag. The priority is stored in the Prio column as the number behind the VorgangPrio
 * enum and cast back on reading.
 */
using Lib.DB;
using Lib.Enums;
using Lib.Model;
using System.Collections.Generic;
using System.Data;

namespace Lib.Manager
{
    public class VorgängeManager : BaseManager<Vorgang>
    {
        #region Public methods
        /// <summary>
        /// Filters on GebäudeId only, so entries of every Wohnung in the building are included,
        /// whether ErledigtAm is set or not.
        /// </summary>
        public List<Vorgang> SelectByGebäude(int gebäudeId)
        {
            string sql = _getSelectSQL();
            sql = string.Format("{0} WHERE GebäudeId={1}", sql, gebäudeId);

            return Select(sql);
        }

        public VorgängeManager(Database db)
            : base(db)
        {
        }
        #endregion

        #region Protected methods
        protected override List<TabField> _GetFields()
        {
            return new List<TabField>()
            {
                new TabField("Id", DbType.Int32, true, true, true),
                new TabField("VorgangsartId", DbType.Int32),
                new TabField("GebäudeId", DbType.Int32),
                new TabField("WohnungId", DbType.Int32),
                new TabField("MieterId", DbType.Int32),
                new TabField("EigentümerId", DbType.Int32),
                new TabField("Bezeichnung", DbType.String),
                new TabField("Beschreibung", DbType.String),
                new TabField("FälligAm", DbType.DateTime),
                new TabField("ErledigtAm", DbType.DateTime),
                new TabField("Prio", DbType.Int32),
                new TabField("IstTermin", DbType.Boolean),
            };

        }

        /// <summary>
        /// Priorität is written as its integer value; an enum member whose underlying value is 2,
        /// for example, is stored as 2 in Prio.
        /// </summary>
        protected override object[] _ItemToValues(Vorgang item)
        {
            return new object[]
            {
                item.Id,
                item.VorgangsartId,
                item.GebäudeId,
                item.WohnungId,
                item.MieterId,
                item.EigentümerId,
                item.Bezeichnung,
                item.Beschreibung,
                item.FälligAm,
                item.ErledigtAm,
                (int)item.Priorität,
                item.IstTermin,
            };
        }

        /// <summary>
        /// FälligAm and ErledigtAm use the nullable getter. The Prio int is cast straight to
        /// VorgangPrio, and C# keeps the number even when no enum member has that value.
        /// </summary>
        protected override Vorgang _ValuesToItem(object[] values)
        {
            Vorgang result = new Vorgang();

            int i = 0;
            result.Id = DbTools.GetInt(values[i++]);
            result.VorgangsartId = DbTools.GetInt(values[i++]);
            result.GebäudeId = DbTools.GetInt(values[i++]);
            result.WohnungId = DbTools.GetIntNullable(values[i++]);
            result.MieterId = DbTools.GetIntNullable(values[i++]);
            result.EigentümerId = DbTools.GetIntNullable(values[i++]);
            result.Bezeichnung = DbTools.GetString(values[i++]);
            result.Beschreibung = DbTools.GetString(values[i++]);
            result.FälligAm = DbTools.GetDateTimeNullable(values[i++]);
            result.ErledigtAm = DbTools.GetDateTimeNullable(values[i++]);
            result.Priorität = (VorgangPrio)DbTools.GetInt(values[i++]);
            result.IstTermin = DbTools.GetBoolean(values[i]);

            return result;

        }

        protected override string _GetTabName()
        {
            return "Vorgänge";
        }
        #endregion
    }
}
