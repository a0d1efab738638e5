/*
 * Maps consumption units (Verbrauchseinheit) to the Verbrauchseinheiten table with the columns Id,
 * Bezeichnung and IstSystem. BrennstoffeManager.SelectWithEinheiten loads all rows through this
 * class to attach units to fuels.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lib.Annotations;
using Lib.DB;
using Lib.Model;

namespace Lib.Manager
{
    public class VerbrauchseinheitenManager : BaseManager<Verbrauchseinheit>
    {
        public VerbrauchseinheitenManager(Database db) : base(db) {}

        protected override List<TabField> _GetFields()
        {
            return new List<TabField>
            {
                new TabField("Id", DbType.String, true, true),
                new TabField("Bezeichnung", DbType.String), new TabField("IstSystem", DbType.Boolean)
            };
        }

        protected override object[] _ItemToValues(Verbrauchseinheit item)
        {
            return new object[]
            {
                item.Id, item.Bezeichnung, item.IstSystem
            };
        }

        /// <summary>
        /// The three values arrive in _GetFields order, so index 0 is the Id that is matched
        /// against Brennstoff.VerbrauchseinheitId.
        /// </summary>
        protected override Verbrauchseinheit _ValuesToItem( object[] values)
        {
            var tmp = new Verbrauchseinheit();
            var i = 0;
            tmp.Id = DbTools.GetInt(values[i++]);
            tmp.Bezeichnung = DbTools.GetString(values[i++]);
            tmp.IstSystem = DbTools.GetBoolean(values[i]);
            return tmp;
        }

        protected override string _GetTabName()
        {
            return "Verbrauchseinheiten";
        }
    }
}
