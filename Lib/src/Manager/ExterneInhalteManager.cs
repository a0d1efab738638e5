/*
 * Maps ExterneInhalt records to the ExterneInhalte table with three columns, Id, Bezeichnung and
 * Inhalt, and adds no queries beyond those of BaseManager.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lib.Annotations;
using Lib.DB;
using Lib.Model;

namespace Lib.Manager
{
    public class ExterneInhalteManager : BaseManager<ExterneInhalt>
    {
        public ExterneInhalteManager(Database db) : base(db) {}

        protected override List<TabField> _GetFields()
        {
            return new List<TabField>
            {
                new TabField("Id", DbType.Int32, true, true),
                new TabField("Bezeichnung", DbType.String),
                new TabField("Inhalt", DbType.String)
            };
        }

        protected override object[] _ItemToValues(ExterneInhalt item)
        {
            return new object[]
            {
                item.Id, item.Bezeichnung, item.Inhalt
            };
        }

        /// <summary>
        /// Reads the values by position in the order of _GetFields: index 0 is Id, 1 is Bezeichnung
        /// and 2 is Inhalt. Adding a column therefore means changing all three mapping methods
        /// together.
        /// </summary>
        protected override ExterneInhalt _ValuesToItem( object[] values)
        {
            var tmp = new ExterneInhalt();
            var i = 0;
            tmp.Id = DbTools.GetInt(values[i++]);
            tmp.Bezeichnung = DbTools.GetString(values[i++]);
            tmp.Inhalt = DbTools.GetString(values[i]);
            return tmp;
        }

        protected override string _GetTabName()
        {
            return "ExterneInhalte";
        }
    }
}
