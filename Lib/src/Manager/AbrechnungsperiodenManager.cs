/*
 * Maps the Abrechnungsperioden table to Abrechnungsperiode objects on top of BaseManager and adds
 * filters by building and by the active flag. SelectByGebäude can also attach each period's
 * Abrechnungsinfo, loaded through an AbrechnungsinfosManager on the same Database. Update writes
 * the base result into the model's Id for new records, so callers can use the Id after saving.
 */
using Lib.DB;
using Lib.Enums;
using Lib.Model;
using System.Collections.Generic;
using System.Data;

namespace Lib.Manager
{
    public class AbrechnungsperiodenManager : BaseManager<Abrechnungsperiode>
    {
        #region Public methods

        /// <summary>
        /// When mitAbrechnunginfos is set, every Abrechnungsinfo row is loaded once and matched in
        /// memory, rather than running one query per period. Find takes the first info whose
        /// AbrechnungsperiodeId equals the period Id and leaves null where none matches.
        /// </summary>
        public List<Abrechnungsperiode> SelectByGebäude(int gebäudeId, bool mitAbrechnunginfos = false)
        {
            string sql = _getSelectSQL();
            sql = string.Format("{0} WHERE GebäudeId={1}", sql, gebäudeId);

            var result = Select(sql);
            if (mitAbrechnunginfos)
            {
                AbrechnungsinfosManager abrechnungsinfosManager = new AbrechnungsinfosManager(Database);
                var alleInfos = abrechnungsinfosManager.Select();
                foreach (var periode in result)
                {
                    periode.Abrechnungsinfo = alleInfos.Find(x => x.AbrechnungsperiodeId == periode.Id);
                }
            }
            return result;
        }

        public List<Abrechnungsperiode> SelectAktive()
        {
            string sql = _getSelectSQL();
            // The flag is compared as a literal in the SQL text, and no building filter is
            // applied, so active periods of all buildings come back.
            sql += " WHERE IstAktiv=true";

            return Select(sql);
        }

        /// <summary>
        /// For a model in EditState.New, a non-zero result of the base update is taken as the
        /// generated key and written to model.Id. Models in any other state keep their Id.
        /// </summary>
        public override int Update(Abrechnungsperiode model)
        {
            int result = base.Update(model);
            if (result != 0 && model.EditState == EditState.New)
                model.Id = result;

            return result;
        }
        public AbrechnungsperiodenManager(Database db)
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
                new TabField("GebäudeId", DbType.Int32),
                new TabField("Bezeichnung", DbType.String),
                new TabField("Von", DbType.DateTime),
                new TabField("Bis", DbType.DateTime),
                new TabField("IstHeizung", DbType.Boolean),
                new TabField("IstAktiv", DbType.Boolean),
                new TabField("Jahresabschluss", DbType.Boolean),
                new TabField("Bemerkung", DbType.String),
            };
        }

        protected override object[] _ItemToValues(Abrechnungsperiode item)
        {
            return new object[]
            {
                item.Id,
                item.GebäudeId,
                item.Bezeichnung,
                item.Von,
                item.Bis,
                item.IstHeizung,
                item.IstAktiv,
                item.JahresabschlussDurchgeführt,
                item.Bemerkung,
            };
        }

        /// <summary>
        /// The property JahresabschlussDurchgeführt is stored in the Jahresabschluss column. Values
        /// are read by position, so this order must match _GetFields and _ItemToValues.
        /// </summary>
        protected override Abrechnungsperiode _ValuesToItem(object[] values)
        {
            Abrechnungsperiode result = new Abrechnungsperiode();

            int i = 0;
            result.Id = DbTools.GetInt(values[i++]);
            result.GebäudeId = DbTools.GetInt(values[i++]);
            result.Bezeichnung = DbTools.GetString(values[i++]);
            result.Von = DbTools.GetDateTime(values[i++]);
            result.Bis = DbTools.GetDateTime(values[i++]);
            result.IstHeizung = DbTools.GetBoolean(values[i++]);
            result.IstAktiv = DbTools.GetBoolean(values[i++]);
            result.JahresabschlussDurchgeführt = DbTools.GetBoolean(values[i++]); 
            result.Bemerkung = DbTools.GetString(values[i]);

            return result;
        }

        protected override string _GetTabName()
        {
            return "Abrechnungsperioden";
        }
        #endregion
    }
}
