/*
 * Reads and writes the System table, which holds settings rows keyed by a string ID, with the main
 * settings row under the key "SYSTEM". SelectById insists on exactly one matching row and throws
 * otherwise, so callers always get a Systemdata object. DeleteQi and ResetAppStart load a row,
 * change it and pass it back to Update, while IstQuickimmoDatabase only counts rows with ID 'QI'.
 * The converters map 16 columns by position, and several property names differ from their column
 * names.
 */
using System.Collections.Generic;
using System.Data;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Model;

namespace Lib.Manager
{
    public class SystemdataManager : BaseManager<Systemdata>
    {
        private readonly string _id;

        public SystemdataManager(Database db)
            : base(db)
        {
            _id = "SYSTEM";
        }

        [NotNull]
        public Systemdata SelectById(string id = null)
        {
            // With no argument the default key is used. Any key has its single quotes doubled
            // before it is placed in the SQL literal.
            var queryId = id ?? _id;

            var sql = _getSelectSQL();
            sql = sql + " WHERE ID='" + queryId.Replace("'", "''") + "'";

            var list = Select(sql);
            // Zero rows, several rows or a null entry all end in the exception, which names the
            // key that was looked up.
            if (list.Count == 1 && list[0] != null) {
                return list[0];
            }

            throw new System.ApplicationException("Datensatz mit dem Schlüssel='" + queryId + "' soll ein Datensatz haben!");
        }

        public void DeleteQi()
        {
            // The existence check comes first because SelectById would throw when no QI row
            // exists. With the check, the method does nothing on such databases.
            if (IstQuickimmoDatabase()) {
                var sUas = SelectById("QI");

                sUas.EditState = EditState.Deleted;
                Update(sUas);
            }
        }

        public bool IstQuickimmoDatabase()
        {
            var sql = "SELECT count(ID) FROM " + _GetTabName() + " WHERE ID='QI'";
            var result = Database.GetScalarAsInt(sql);

            // A count of exactly 1 is required; zero, or more than one row with that key, gives
            // false.
            return result == 1;
        }

        public void ResetAppStart()
        {
            // Loads the default row. SelectById throws if that row is missing, so no reset happens
            // then.
            var systemData = SelectById();

            systemData.AppStartCount = 0;
            Update(systemData);
        }

        protected override List<TabField> _GetFields()
        {
            return new List<TabField>
            {
                new TabField("ID", DbType.String, true, false, true),
                new TabField("Währung", DbType.String),
                new TabField("RgNr_Prefix", DbType.String),
                new TabField("RgNr_LastNr", DbType.String),
                new TabField("RgNr_Format", DbType.String),
                new TabField("BnrWarnung", DbType.Boolean),
                new TabField("SepaMandateReferenceNumberCounter", DbType.Single),
                new TabField("MHGZeitraum", DbType.Int32),
                new TabField("MHGProzent1", DbType.Double),
                new TabField("BackupPath", DbType.String),
                new TabField("Betragsvorgabe", DbType.Boolean),
                new TabField("MieterEigentuemerZeigen", DbType.Int32),
                new TabField("BackupInterval", DbType.Int32),
                new TabField("ProgVersion", DbType.String),
                new TabField("AppStart", DbType.Int32),
                new TabField("Versionsnummer", DbType.String)
            };
        }

        protected override object[] _ItemToValues([NotNull] Systemdata item)
        {
            // Columns and properties differ by name: RgNr_Format holds
            // RechnungsnummerAnzahlStellen, BnrWarnung holds BelegNrPruefen, and
            // SepaMandateReferenceNumberCounter holds LastMandatNr. AppStart holds AppStartCount,
            // and Versionsnummer holds DbVersion.
            return new object[]
            {
                item.StringId,
                item.Währung,
                item.RechnungsnummerPrefix,
                item.RechnungnummerLastNr,
                item.RechnungsnummerAnzahlStellen,
                item.BelegNrPruefen,
                item.LastMandatNr,
                item.MhgZeitraum,
                item.MhgProzent,
                item.BackupPath,
                item.Betragsvorgabe,
                (int) item.MieterEigentümerZeigen,
                item.BackupInterval,
                item.ProgrammVersion,
                item.AppStartCount,
                item.DbVersion
            };
        }

        protected override Systemdata _ValuesToItem([NotNull] object[] values)
        {
            var item = new Systemdata();
            var cnt = 0;

            item.StringId = DbTools.GetString(values[cnt++]);
            item.Währung = DbTools.GetString(values[cnt++]);
            item.RechnungsnummerPrefix = DbTools.GetString(values[cnt++]);
            // Null columns get fallbacks here: 0 for the last number, the MHG values and the
            // display mode, and 1 for the digit count.
            item.RechnungnummerLastNr = DbTools.GetIntNullable(values[cnt++]) ?? 0;
            item.RechnungsnummerAnzahlStellen = DbTools.GetIntNullable(values[cnt++]) ?? 1;
            item.BelegNrPruefen = DbTools.GetBoolean(values[cnt++]);
            item.LastMandatNr = DbTools.GetDouble(values[cnt++]);
            item.MhgZeitraum = DbTools.GetIntNullable(values[cnt++]) ?? 0;
            item.MhgProzent = DbTools.GetDoubleNullable(values[cnt++]) ?? 0;
            item.BackupPath = DbTools.GetString(values[cnt++]);
            item.Betragsvorgabe = DbTools.GetBoolean(values[cnt++]);
            item.MieterEigentümerZeigen = (VertragShowType) (DbTools.GetIntNullable(values[cnt++]) ?? 0);
            item.BackupInterval = DbTools.GetInt(values[cnt++]);
            item.ProgrammVersion = DbTools.GetString(values[cnt++]);
            item.AppStartCount = DbTools.GetInt(values[cnt++]);
            item.DbVersion = DbTools.GetString(values[cnt]);

            return item;
        }

        protected override string _GetTabName()
        {
            return "System";
        }
    }
}
