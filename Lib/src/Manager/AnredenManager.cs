/*
 * Maps the Anreden table, with its columns Id and Bezeichnung, to Anrede objects through
 * BaseManager and offers a sorted select. AdressenManager reads all salutations through this class
 * to fill the salutation texts of addresses.
 */
#region using

using Lib.DB;
using Lib.Model;
using System.Collections.Generic;
using System.Data;
using Lib.Annotations;
using Lib.Enums;

#endregion

namespace Lib.Manager
{
    public class AnredenManager : BaseManager<Anrede>
    {
        #region Constructors
        public AnredenManager(Database db) : base(db)
        {
        }
        #endregion // Constructors

        /// <summary>
        /// Copies a nonzero result of base.Update into model.Id for new models, the same way
        /// AdressenManager.Update does.
        /// </summary>
        public override int Update(Anrede model)
        {
            int insertedId = base.Update(model);
            if (insertedId != 0 && model.EditState == EditState.New)
            { model.Id = insertedId; }
            return insertedId;
        }

        /// <summary>
        /// Sorts with Anrede's default comparison; List.Sort throws InvalidOperationException if
        /// Anrede provides none.
        /// </summary>
        [NotNull]
        public List<Anrede> SelectSortiert()
        {
            List<Anrede> anreden = Select();
            anreden.Sort();
            return anreden;
        }
        
        protected override List<TabField> _GetFields()
        {
            return new List<TabField>
            {
                new TabField("Id",DbType.String,true,true,true),
                new TabField("Bezeichnung",DbType.String)
            };
        }

        protected override object[] _ItemToValues([NotNull]Anrede item)
        {
            return new object[]
            {
                item.Id,
                item.Bezeichnung
            };
        }

        /// <summary>
        /// Reads by position: index 0 is Id and index 1 is Bezeichnung, in the same order as
        /// _GetFields.
        /// </summary>
        protected override Anrede _ValuesToItem([NotNull]object[] values)
        {
            Anrede item = new Anrede();
            int i = 0;
            item.Id = DbTools.GetInt(values[i++]);
            item.Bezeichnung = DbTools.GetString(values[i]);
            return item;
        }

        protected override string _GetTabName()
        {
            return "Anreden";
        }
    }
}
