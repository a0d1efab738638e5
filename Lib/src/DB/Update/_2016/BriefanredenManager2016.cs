using System.Collections.Generic;
using System.Text;
using Lib.Model;
using System.Data;

namespace Lib.DB.Update._2016
{
    class BriefanredenManager2016 : BaseManager2016<Briefanrede2016>
    {
        public BriefanredenManager2016(Database db)
            : base(db)
        {
        }

        protected override List<TabField> _GetFields()
        {
            var result = new List<TabField>()
            {
                new TabField("sal2ID", DbType.String, true, false, true)
                , new TabField("sal2Text", DbType.String)
            };

            return result;
        }

        /// <summary>
        /// wandelt eine Briefanrede in ein Objektarray um, um es in die Datenbank schreiben zu können 
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override object[] _ItemToValues(Briefanrede2016 item)
        {
            var result = new object[]
            {
                item.Id, item.Bezeichnung
            };
            return result;
        }

        /// <summary>
        /// wandelt ein Objektarray, das man von einem Reader der Datenbank erhält, in eine Briefanrede um
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        protected override Briefanrede2016 _ValuesToItem(object[] values)
        {
            var result = new Briefanrede2016();
            int i = 0;
            result.Id = DbTools.GetString(values[i++]);
            result.Bezeichnung = DbTools.GetString(values[i]);
            return result;
        }

        protected override string _GetTabName()
        {
            return "[Sonstig - Briefanrede]";
        }
    }
}
