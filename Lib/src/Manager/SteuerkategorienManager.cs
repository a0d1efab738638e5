/*
 * Reads and writes tax categories, a table of Id and Bezeichnung, and returns them sorted from the
 * parameterless Select.
 */
using System.Collections.Generic;
using System.Data;
using Lib.Annotations;
using Lib.DB;
using Lib.Model;
// ReSharper disable UnusedMember.Global
// ReSharper disable EmptyConstructor

namespace Lib.Manager
{
    public class SteuerkategorienManager : BaseManager<Steuerkategorie>
    {
        public SteuerkategorienManager(Database db)
            : base(db)
        {
        }

        [NotNull]
        public override List<Steuerkategorie> Select()
        {
            // The list from base.Select is sorted in place using the default comparer of
            // Steuerkategorie, so the order is whatever that comparison defines. Every caller of
            // this Select gets the sorted order.
            var list = base.Select();

            list.Sort();

            return list;
        }

        protected override List<TabField> _GetFields()
        {
            // There are only two columns, and the converters read and write Id and Bezeichnung in
            // this same order.
            return new List<TabField>
            {
                new TabField("Id", DbType.Int32, true, true, true),
                new TabField("Bezeichnung", DbType.String)
            };
        }

        protected override object[] _ItemToValues(Steuerkategorie item)
        {
            return new object[]
            {
                item.Id,
                item.Bezeichnung
            };
        }

        protected override Steuerkategorie _ValuesToItem(object[] values)
        {
            var item = new Steuerkategorie();
            var cnt = 0;

            item.Id = DbTools.GetInt(values[cnt++]);
            item.Bezeichnung = DbTools.GetString(values[cnt]);

            return item;
        }

        protected override string _GetTabName()
        {
            return "Steuerkategorien";
        }
    }
}
