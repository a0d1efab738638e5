// Stand-in for the grid library's Excel exporter (namespaces
// Infragistics.Windows.DataPresenter.ExcelExporter, Infragistics.Documents.Excel): writes the rows
// that the grid shows, with the column headers, as one worksheet of an .xlsx file.
using System;
using Infragistics.DataPresenter;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows.Controls;
using Infragistics.Documents.Excel;
using Infragistics.Windows.Controls.Primitives;

namespace Infragistics.Documents.Excel
{
    public enum WorkbookFormat
    {
        Excel97To2003,
        Excel2007
    }
}

namespace Infragistics.Windows.DataPresenter.ExcelExporter
{
    public class DataPresenterExcelExporter
    {
        private const string Main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        private const string RelationshipBase = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/";

        public void Export(DataPresenterBase dataPresenter, string fileName, WorkbookFormat workbookFormat)
        {
            // Any format other than Excel2007 throws in this stub. The grid library's exporter
            // also writes the older .xls format for Excel97To2003.
            if (workbookFormat != WorkbookFormat.Excel2007)
                throw new NotSupportedException("Nur das Format Excel2007 (.xlsx) wird geschrieben.");

            var columns = dataPresenter.Columns.OfType<FieldColumn>().Where(c => c.Visibility == System.Windows.Visibility.Visible)
                .OrderBy(c => c.DisplayIndex).ToList();
            var sheet = new StringBuilder();
            sheet.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><worksheet xmlns=\"" + Main + "\"><sheetData>");
            sheet.Append("<row>");
            foreach (var column in columns) AppendCell(sheet, column.Header);
            sheet.Append("</row>");
            foreach (var record in dataPresenter.Items.OfType<DataRecord>())
            {
                sheet.Append("<row>");
                foreach (var column in columns)
                    AppendCell(sheet, record.FieldLayout?.Fields[column.Field.Name]?.GetValue(record));
                sheet.Append("</row>");
            }
            sheet.Append("</sheetData></worksheet>");

            using (var package = Package.Open(fileName, FileMode.Create))
            {
                var workbookUri = new Uri("/xl/workbook.xml", UriKind.Relative);
                var workbook = package.CreatePart(workbookUri, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml");
                package.CreateRelationship(workbookUri, TargetMode.Internal, RelationshipBase + "officeDocument");
                var sheetUri = new Uri("/xl/worksheets/sheet1.xml", UriKind.Relative);
                var sheetPart = package.CreatePart(sheetUri, "application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml");
                var relationship = workbook.CreateRelationship(new Uri("worksheets/sheet1.xml", UriKind.Relative), TargetMode.Internal, RelationshipBase + "worksheet");
                Write(workbook, "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><workbook xmlns=\"" + Main
                    + "\" xmlns:r=\"" + RelationshipBase.TrimEnd('/') + "\"><sheets><sheet name=\"Tabelle1\" sheetId=\"1\" r:id=\""
                    + relationship.Id + "\"/></sheets></workbook>");
                Write(sheetPart, sheet.ToString());
            }
        }

        /// <summary>Numbers as numbers, everything else as the text that the grid shows.</summary>
        private static void AppendCell(StringBuilder sheet, object value)
        {
            if (value != null && !(value is bool) && Utilities.IsNumericType(value.GetType()))
            {
                sheet.Append("<c><v>").Append(Convert.ToString(value, CultureInfo.InvariantCulture)).Append("</v></c>");
                return;
            }
            var text = CellText.Format(value);
            sheet.Append("<c t=\"inlineStr\"><is><t xml:space=\"preserve\">").Append(SecurityElement.Escape(text)).Append("</t></is></c>");
        }

        private static void Write(PackagePart part, string xml)
        {
            using (var stream = part.GetStream())
            {
                var bytes = new UTF8Encoding(false).GetBytes(xml);
                stream.Write(bytes, 0, bytes.Length);
            }
        }
    }
}
