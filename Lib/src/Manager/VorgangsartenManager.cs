/*
 * Maps the Vorgangsarten table to Vorgangsart objects through BaseManager and returns all kinds
 * sorted. The columns Id, Bezeichnung and IstSystem are the same set as in RollenManager but are
 * kept in their own table.
 */
using Lib.DB;
using Lib.Model;
using System.Collections.Generic;
using System.Data;

namespace Lib.Manager
{
    public class VorgangsartenManager : BaseManager<Vorgangsart>
    {
        #region Public methods


        /// <summary>
        /// Reads the whole table and sorts it with the Vorgangsart type's comparison; the sort is
        /// not stable.
        /// </summary>
        public List<Vorgangsart> SelectSortiert()
        {
            var result = Select();
            result.Sort();
            return result;
        }

        public VorgangsartenManager(Database db)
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
                new TabField("Bezeichnung", DbType.String),
                new TabField("IstSystem", DbType.Boolean)
            };
        }

        protected override object[] _ItemToValues(Vorgangsart item)
        {
            return new object[]
            {
                item.Id,
                item.Bezeichnung,
                item.IstSystem,
            };
        }

        /// <summary>
        /// Values are read by position in the order of _GetFields.
        /// </summary>
        protected override Vorgangsart _ValuesToItem(object[] values)
        {
            Vorgangsart result = new Vorgangsart();

            int i = 0;
            result.Id = DbTools.GetInt(values[i++]);
            result.Bezeichnung = DbTools.GetString(values[i++]);
            result.IstSystem = DbTools.GetBoolean(values[i]);

            return result;
        }

        protected override string _GetTabName()
        {
            return "Vorgangsarten";
        }
        #endregion
    }
}
