/*
 * Maps report file entries between the ReportFiles table and ReportFile objects, with lookups by
 * file name and by owning report. The four columns share one order across the field list and both
 * converters.
 */
using System.Collections.Generic;
using System.Data;
using Lib.Annotations;
using Lib.DB;
using Lib.Model;

namespace Lib.Manager
{
    public class ReportfileManager : BaseManager<ReportFile>
    {
        public ReportfileManager(Database db)
            : base(db)
        {
        }

        public bool ReportfileNameVorhanden(string fileName)
        {
            // Loads every row and compares Bezeichnung with ==, an exact, case-sensitive match.
            // Returns false for an empty table.
            return Select().Find(x => x != null && x.Bezeichnung == fileName) != null;
        }

        [NotNull]
        public List<ReportFile> SelectByReport(int reportId)
        {
            var sql = _getSelectSQL();

            // reportId is an int, so the filter text holds only a number, for example "WHERE
            // ReportId=4".
            sql = string.Format("{0} WHERE ReportId={1}", sql, reportId);

            return Select(sql);
        }

        protected override List<TabField> _GetFields()
        {
            return new List<TabField>
            {
                new TabField("Id", DbType.Int32, true, true, true),
                new TabField("ReportId", DbType.Int32),
                new TabField("Bezeichnung", DbType.String),
                new TabField("IstSystemReport", DbType.Boolean)
            };
        }

        protected override object[] _ItemToValues([NotNull] ReportFile item)
        {
            return new object[]
            {
                item.Id,
                item.ReportId,
                item.Bezeichnung,
                item.IstSystemReport
            };
        }

        protected override ReportFile _ValuesToItem([NotNull] object[] values)
        {
            var item = new ReportFile();
            var cnt = 0;

            item.Id = DbTools.GetInt(values[cnt++]);
            item.ReportId = DbTools.GetInt(values[cnt++]);
            item.Bezeichnung = DbTools.GetString(values[cnt++]);
            // The last field is read at cnt without incrementing because it is the final column.
            item.IstSystemReport = DbTools.GetBoolean(values[cnt]);

            return item;
        }

        protected override string _GetTabName()
        {
            return "ReportFiles";
        }
    }
}
