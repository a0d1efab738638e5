/*
 * Maps the Abrechnungsinfos table to Abrechnungsinfo objects through the BaseManager template. The
 * field list, the value array and the read-back order describe the same four columns in the same
 * positions, and the base class runs the SQL. SelectByAbrechnungsperiode adds a lookup that
 * expects at most one row per period.
 */
using Lib.DB;
using Lib.Model;
using System;
using System.Collections.Generic;
using System.Data;

namespace Lib.Manager
{
    public class AbrechnungsinfosManager : BaseManager<Abrechnungsinfo>
    {
        #region Public methods

        /// <summary>
        /// Returns the single row for the period, or null when there is none. It throws when the
        /// period has several; two matching rows, for example, give an ApplicationException naming
        /// the id and the count 2.
        /// </summary>
        public Abrechnungsinfo SelectByAbrechnungsperiode(int abrechnungsperiodeId)
        {
            string sql = _getSelectSQL();
            sql = string.Format("{0} WHERE AbrechnungsperiodeId={1}", sql, abrechnungsperiodeId);

            var result = Select(sql);
            if (result.Count == 1)
                return result[0];
            else if (result.Count > 0)
                throw new ApplicationException(string.Format("Für AbrechnungsperiodeId=={0} existiert {1} Abrechnungsinformationen!",
                    abrechnungsperiodeId, result.Count));
            else 
                return null;
        }

        public AbrechnungsinfosManager(Database db)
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
                new TabField("AbrechnungsperiodeId", DbType.Int32),
                new TabField("Primärenergiefaktor", DbType.Double),
                new TabField("Klimafaktor", DbType.Double),
            };
        }

        protected override object[] _ItemToValues(Abrechnungsinfo item)
        {
            return new object[]
            {
                item.Id,
                item.AbrechnungsperiodeId,
                item.Primärenergiefaktor,
                item.Klimafaktor,
            };
        }

        /// <summary>
        /// Columns are read by position in the order of _GetFields, so a new column must go at the
        /// same index in all three lists.
        /// </summary>
        protected override Abrechnungsinfo _ValuesToItem(object[] values)
        {
            Abrechnungsinfo result = new Abrechnungsinfo();

            int i = 0;
            result.Id = DbTools.GetInt(values[i++]);
            result.AbrechnungsperiodeId = DbTools.GetInt(values[i++]);
            result.Primärenergiefaktor = DbTools.GetDouble(values[i++]);
            result.Klimafaktor = DbTools.GetDouble(values[i]);

            return result;
        }

        protected override string _GetTabName()
        {
            return "Abrechnungsinfos";
        }
        #endregion

    }
}
