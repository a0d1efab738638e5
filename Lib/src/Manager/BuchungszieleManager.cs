/*
 * Maps the Buchungsziele table to Buchungsziel objects through BaseManager. It offers a sorted
 * list and an Update that writes the base result into the Id of new records.
 */
using Lib.DB;
using Lib.Enums;
using Lib.Model;
using System.Collections.Generic;
using System.Data;

namespace Lib.Manager
{
    public class BuchungszieleManager : BaseManager<Buchungsziel>
    {
        #region Public methods
        /// <summary>
        /// List.Sort uses the Buchungsziel type's own comparison and is not stable, so items that
        /// compare equal may change order.
        /// </summary>
        public List<Buchungsziel> SelectSortiert()
        {
            var result = Select();
            result.Sort();
            return result;
        }

        public BuchungszieleManager(Database db)
            : base(db)
        {
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// For a model in EditState.New, a non-zero result is stored as its Id so the object can be
        /// referenced after the insert. In every other case the Id is left untouched.
        /// </summary>
        public override int Update(Buchungsziel model)
        {
            int result = base.Update(model);
            if (result != 0 && model.EditState == EditState.New)
                model.Id = result;

            return result;
        }

        protected override List<TabField> _GetFields()
        {
            return new List<TabField>()
            {
                new TabField("Id", DbType.String, true, true, true ),
                new TabField("Bezeichnung", DbType.String)
            };
        }

        protected override object[] _ItemToValues(Buchungsziel item)
        {
            return new object[]
            {
                item.Id,
                item.Bezeichnung
            };
        }

        protected override Buchungsziel _ValuesToItem(object[] values)
        {
            Buchungsziel result = new Buchungsziel();

            int i = 0;
            result.Id = DbTools.GetInt(values[i++]);
            result.Bezeichnung = DbTools.GetString(values[i]);

            return result;
        }

        protected override string _GetTabName()
        {
            return "Buchungsziele";
        }
        #endregion
    }
}
