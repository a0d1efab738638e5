/*
 * Maps the Objekttypen table, which has three columns, to Objekttyp objects. It adds a sorted read
 * and an Update that stores the returned key on new items.
 */
using System.Collections.Generic;
using System.Data;
using Lib.Annotations;
using Lib.DB;
using Lib.Model;

namespace Lib.Manager
{
    public class ObjekttypManager : BaseManager<Objekttyp>
    {
        public ObjekttypManager(Database db) : base(db) { }

        [NotNull]
        public List<Objekttyp> SelectSortiert()
        {
            List<Objekttyp> list = this.Select();
            // List.Sort with no comparer orders the freshly loaded list in place using the default
            // comparer of Objekttyp.
            list.Sort();
            return list;
        }

        public override int Update(Objekttyp model)
        {
            // As in MieterManager, a non-zero return for a new model is written into Id, so the
            // object knows its key after the insert.
            int liRet = base.Update(model);
            if (liRet != 0 && model.EditState == Enums.EditState.New)
            {
                model.Id = liRet;
            }
            return liRet;
        }

        protected override List<TabField> _GetFields()
        {
            return new List<TabField>
            {
                new TabField("Id", DbType.Int32, true, true),
                new TabField("Bezeichnung", DbType.String),
                new TabField("IstWohnung", DbType.Boolean)
            };
        }

        protected override object[] _ItemToValues([NotNull] Objekttyp item)
        {
            return new object[]
            {
                item.Id,
                item.Bezeichnung,
                item.IstWohnung
            };
        }

        protected override Objekttyp _ValuesToItem([NotNull] object[] values)
        {
            Objekttyp ret = new Objekttyp();
            int index = 0;
            ret.Id = DbTools.GetInt(values[index++]);
            ret.Bezeichnung = DbTools.GetString(values[index++]);
            ret.IstWohnung = DbTools.GetBoolean(values[index]);
            return ret;
        }

        protected override string _GetTabName()
        {
            // The table name is plural and differs from the class name, so it cannot be derived
            // from the type.
            return "Objekttypen";
        }
    }
}
