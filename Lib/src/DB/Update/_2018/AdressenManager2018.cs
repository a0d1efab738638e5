/*
 * Maps Adresse2018 to the Adressen table through the BaseManager2016 column conventions. Nine
 * columns are read and written, with AdrId first as the key for update and delete. Firma is not
 * among the columns, so loaded addresses have no company and a set company is never written.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Lib.Model;

namespace Lib.DB.Update._2018
{
    class AdressenManager2018 :  _2016.BaseManager2016<Adresse2018>
    {
        public AdressenManager2018(Database db) : base(db)
        {
        }

        /// <summary>
        /// The order here fixes the SELECT column order, the parameter names and the index of each
        /// value in the two conversion methods. salID and sal2ID hold the salutation and letter
        /// salutation ids.
        /// </summary>
        protected override List<TabField> _GetFields()
        {
            var result = new List<TabField>()
            {
                new TabField("AdrId", System.Data.DbType.String, true, false, true)
                , new TabField("salID", System.Data.DbType.String)
                , new TabField("sal2ID", System.Data.DbType.String)
                , new TabField("AnredeFrei", System.Data.DbType.String)
                , new TabField("BriefanredeFrei", System.Data.DbType.String)
                , new TabField("Vorname", System.Data.DbType.String)
                , new TabField("Name", System.Data.DbType.String)
                , new TabField("bkID1", System.Data.DbType.String)
                , new TabField("bkID2", System.Data.DbType.String)
            };

            return result;
        }

        /// <summary>
        /// wandelt eine Adresse in ein Objektarray um, um es in die Datenbank schreiben zu können 
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override object[] _ItemToValues(Adresse2018 item)
        {
            // Same nine positions as _GetFields. AnredeId goes to salID and Nachname goes to Name.
            var result = new object[]
            {
                item.Id, item.AnredeId, item.BriefanredeId, item.AnredeFrei, item.BriefanredeFrei, item.Vorname, item.Nachname, item.BankkontoId1, item.BankkontoId2
            };
            return result;
        }

        /// <summary>
        /// wandelt ein Objektarray, das man von einem Reader der Datenbank erhält, in eine Adresse um
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        protected override Adresse2018 _ValuesToItem(object[] values)
        {
            // Reads the values by the same positions. Each column is converted through
            // DbTools.GetString.
            var result = new Adresse2018();
            int i = 0;
            result.Id = DbTools.GetString(values[i++]);
            result.AnredeId = DbTools.GetString(values[i++]);
            result.BriefanredeId = DbTools.GetString(values[i++]);
            result.AnredeFrei = DbTools.GetString(values[i++]);
            result.BriefanredeFrei = DbTools.GetString(values[i++]);
            result.Vorname = DbTools.GetString(values[i++]);
            result.Nachname = DbTools.GetString(values[i++]);
            result.BankkontoId1 = DbTools.GetString(values[i++]);
            result.BankkontoId2 = DbTools.GetString(values[i]);
            return result;
        }

        protected override string _GetTabName()
        {
            return "Adressen";
        }
    }
}
