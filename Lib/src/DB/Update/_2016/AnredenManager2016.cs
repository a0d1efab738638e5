using System.Collections.Generic;
using System.Text;
using Lib.Model;
using System.Data;

namespace Lib.DB.Update._2016
{
    class AnredenManager2016 : BaseManager2016<Anrede2016>
    {
        public AnredenManager2016(Database db)
            : base(db)
        {
        }

        /// <summary>
        /// salId is the key and is supplied by the caller. The order must match _ItemToValues and
        /// _ValuesToItem.
        /// </summary>
        protected override List<TabField> _GetFields()
        {
            var result = new List<TabField>()
            {
                new TabField("salId", DbType.String, true, false, true)
                , new TabField("salText", DbType.String)
            };

            return result;
        }

        /// <summary>
        /// wandelt eine Anrede in ein Objektarray um, um es in die Datenbank schreiben zu können 
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override object[] _ItemToValues(Anrede2016 item)
        {
            var result = new object[]
            {
                item.Id, item.Bezeichnung
            };
            return result;
        }

        /// <summary>
        /// wandelt ein Objektarray, das man von einem Reader der Datenbank erhält, in eine Anrede um
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        protected override Anrede2016 _ValuesToItem(object[] values)
        {
            var result = new Anrede2016();
            int i = 0;
            result.Id = DbTools.GetString(values[i++]);
            result.Bezeichnung = DbTools.GetString(values[i]);
            return result;
        }

        protected override string _GetTabName()
        {
            // The table name contains a space and a hyphen, so the brackets are required in the
            // SQL.
            return "[Sonstig - Anrede]";
        }
    }
}
