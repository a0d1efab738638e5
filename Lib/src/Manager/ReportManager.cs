/*
 * Loads report definitions from the Reports table and adds a category and, optionally, the name of
 * the report's file. SelectByName and SelectById each fetch one row and throw an
 * ApplicationException when it is absent. Each then derives Kategorie from the report's
 * Bezeichnung through a fixed table of names in GetKategorie. When fillFileName is true,
 * GetFileName asks a new ReportfileManager on the same Database for the linked file and copies its
 * Bezeichnung into FileName. The three converters keep the nine columns in one shared order.
 */
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Model;

namespace Lib.Manager
{
    public class ReportManager : BaseManager<Report>
    {
        public ReportManager(Database db)
            : base(db)
        {
        }

        [NotNull]
        public Report SelectByName(string reportName, bool fillFileName = true)
        {
            // SelectByBezeichnung returns null both for no match and for several matches, so a
            // name registered twice also leads to the exception below.
            var report = SelectByBezeichnung(reportName);

            if (report == null) {
                throw new System.ApplicationException("Report mit dem Namen='" + reportName +
                                                      "' nicht registriert im System!");
            }

            // The category is computed from the name on every load rather than read from a column.
            // A name not listed in GetKategorie gets Sonstige.
            report.Kategorie = GetKategorie(reportName);

            if (fillFileName) {
                report.FileName = GetFileName(report);
            }

            return report;
        }

        [SuppressMessage("ReSharper", "ParameterOnlyUsedForPreconditionCheck.Local")]
        private string GetFileName([NotNull] Report report)
        {
            // A report without ReportfileId, or one whose file row is not found, yields null for
            // FileName rather than an error.
            if (report.ReportfileId.HasValue) {
                var file = new ReportfileManager(Database).Select(report.ReportfileId.Value, false);

                if (file != null) {
                    return file.Bezeichnung;
                }
            }

            return null;
        }

        /// <summary>
        /// Follows the same steps as SelectByName, but looks the report up by primary key and takes
        /// the category from the loaded row's Bezeichnung.
        /// </summary>
        public Report SelectById(int reportId, bool fillFileName = true)
        {
            var report = Select(reportId, false);

            if (report == null) {
                throw new System.ApplicationException($"Report mit Id='{reportId}' nicht registriert im System!");
            }

            report.Kategorie = GetKategorie(report.Bezeichnung);

            if (fillFileName) {
                report.FileName = GetFileName(report);
            }

            return report;
        }

        private Report SelectByBezeichnung(string bezeichnung)
        {
            var sql = _getSelectSQL();
            // Single quotes in the name are doubled so the value stays inside the SQL string
            // literal.
            sql = sql + " WHERE Bezeichnung ='" + bezeichnung?.Replace("'", "''") + "'";

            var list = Select(sql);
            if (list.Count == 1) {
                return list[0];
            }

            return null;
        }

        protected override List<TabField> _GetFields()
        {
            return new List<TabField>
            {
                new TabField("Id", DbType.Int32, true, true, true),
                new TabField("LastReportfileId", DbType.Int32),
                new TabField("Bezeichnung", DbType.String),
                new TabField("Reportgruppe", DbType.String),
                new TabField("Beschreibung", DbType.String),
                new TabField("Typ", DbType.Int32),
                new TabField("IstSerienbrief", DbType.Boolean),
                new TabField("SerienbriefTyp", DbType.Int32),
                new TabField("IstWinword", DbType.Boolean)
            };
        }

        /// <summary>
        /// The ReportfileId property is stored in the LastReportfileId column. Typ is written as
        /// its enum number, and Serienbrieftyp is kept as a plain int.
        /// </summary>
        protected override object[] _ItemToValues([NotNull] Report item)
        {
            return new object[]
            {
                item.Id,
                item.ReportfileId,
                item.Bezeichnung,
                item.Reportgruppe,
                item.Beschreibung,
                (int) item.Typ,
                item.IstSerienbrief,
                item.Serienbrieftyp,
                item.IstWinword
            };
        }

        protected override Report _ValuesToItem([NotNull] object[] values)
        {
            var item = new Report();
            var cnt = 0;

            item.Id = DbTools.GetInt(values[cnt++]);
            // ReportfileId is the only nullable read, which is what lets GetFileName skip the
            // lookup when no file is linked.
            item.ReportfileId = DbTools.GetIntNullable(values[cnt++]);
            item.Bezeichnung = DbTools.GetString(values[cnt++]);
            item.Reportgruppe = DbTools.GetString(values[cnt++]);
            item.Beschreibung = DbTools.GetString(values[cnt++]);
            item.Typ = (ReportTyp) DbTools.GetInt(values[cnt++]);
            item.IstSerienbrief = DbTools.GetBoolean(values[cnt++]);
            item.Serienbrieftyp = DbTools.GetInt(values[cnt++]);
            item.IstWinword = DbTools.GetBoolean(values[cnt]);

            return item;
        }

        protected override string _GetTabName()
        {
            return "Reports";
        }

        private static ReportKategorie GetKategorie(string bezeichnung)
        {
            // Matching is exact and case-sensitive on the full name, so a renamed or differently
            // spelled report falls through to Sonstige. A null name also reaches the default
            // branch.
            switch (bezeichnung) {
                case "Ausweis Haushaltsnahe Dienstleistungen":
                case "Eigentümerausweis Haushaltsnahe Dienstleistungen":
                case "Gesamt- und Einzelabrechnung":
                case "interne Kontrollabrechnung":
                case "Mieterabrechnung":
                    return ReportKategorie.Abrechnung;
                case "Einzelwirtschaftsplan":
                case "Einzelwirtschaftsplan Gesamt":
                case "Wirtschaftsplan":
                    return ReportKategorie.Wirtschaftsplan;

                case "Heizkostenabrechnung (Prozentuale Aufteilung)":
                case "Heizkostenabrechnung m² Brennwertheizkessel (ab 2009)":
                case "Heizkostenabrechnung m² Fernwärme (ab 2009)":
                case "Heizkostenabrechnung nach §9 HKV":
                case "Heizkostenabrechnung nach §9 HKV (ab 2009)":
                case "Heizkostenabrechnung nach §9 HKV (Brennwertheizkessel)":
                case "Heizkostenabrechnung nach §9 HKV (Fernwärme)":
                case "Heizkostenabrechnung nach Quadratmeter":
                case "Heizkostenabrechnung nach Warmwasserwärmemengenzähler":
                    return ReportKategorie.HkAbrechnung;

                case "Mahnschreiben":
                    return ReportKategorie.Mahnwesen;

                default:
                    return ReportKategorie.Sonstige;
            }
        }
    }
}
