/*
 * Maps the Rollen table to Rolle objects through BaseManager and returns all roles sorted. Each
 * row carries an Id, a Bezeichnung and an IstSystem flag.
 */
using Lib.DB;
using Lib.Model;
using System.Collections.Generic;
using System.Data;

namespace Lib.Manager
{
    public class RollenManager : BaseManager<Rolle>
    {
        #region Public methods

        /// <summary>
        /// Loads every role, then sorts in memory with the Rolle type's own comparison. List.Sort
        /// is not stable, so equal roles may swap places.
        /// </summary>
        public List<Rolle> SelectSortiert()
        {
            var result = Select();
            result.Sort();
            return result;
        }

        public RollenManager(Database db)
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

        protected override object[] _ItemToValues(Rolle item)
        {
            return new object[]
            {
                item.Id,
                item.Bezeichnung,
                item.IstSystem,
            };
        }

        /// <summary>
        /// Reads Id, Bezeichnung and IstSystem by position, matching _GetFields.
        /// </summary>
        protected override Rolle _ValuesToItem(object[] values)
        {
            Rolle result = new Rolle();

            int i = 0;
            result.Id = DbTools.GetInt(values[i++]);
            result.Bezeichnung = DbTools.GetString(values[i++]);
            result.IstSystem = DbTools.GetBoolean(values[i]);

            return result;
        }

        protected override string _GetTabName()
        {
            return "Rollen";
        }
        #endregion
    }
}
