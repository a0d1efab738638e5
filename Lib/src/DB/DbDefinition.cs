/*
 * Wraps a Database whose connection is an OleDbConnection and issues Access-dialect DDL (yesno,
 * MEMO, Identity, #date# literals) to inspect and change tables, columns, indexes, views and
 * foreign keys. Existence checks either read the connection's schema collections or probe a table
 * with a query. Most Add and Drop methods have an IfExists or IfNotExists twin that runs the check
 * first and reports whether it acted. Names and SQL fragments are spliced into the statement text
 * as given, some inside square brackets and some bare.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.Linq;

namespace Lib.DB;

public class DbDefinition
{
    /// <summary>
    /// Used for the schema-rowset lookups; the constructor's cast fails for any connection type
    /// other than OleDbConnection.
    /// </summary>
    private readonly OleDbConnection _connection;
    private readonly Database _database;

    public DbDefinition(Database db)
    {
        _database = db;
        _connection = (OleDbConnection)db.GetConnection();
    }

    public Database Database => _database;

    public int Execute(string sql)
    {
        var result = _database.Execute(sql, CommandType.Text);

        if (sql.ToLower().Contains("insert"))
        {
            var id = int.Parse(_database.GetScalar("SELECT @@IDENTITY").ToString());
            if (id != 0)
            {
                result = id;
            }
        }

        return result;
    }

    public bool TableExists(string tableName)
    {
        return DbObjektExists(tableName, "Tables");
    }

    public bool QueryExists(string queryName)
    {
        return DbObjektExists(queryName, "Views");
    }

    /// <summary>
    /// Any exception from the DROP is swallowed, including the one for a view that does not exist,
    /// so callers cannot tell whether anything was dropped.
    /// </summary>
    public void DropQuery(string queryName)
    {
        try
        {
            _database.Execute($"DROP VIEW [{queryName}]", CommandType.Text);
        }
        catch (Exception)
        {
        }
    }

    public void DropTable(string tableName)
    {
        _database.Execute($"DROP TABLE [{tableName}]", CommandType.Text);
    }

    /// <summary>
    /// Returns true only when the table was found and dropped; an error raised by the DROP itself
    /// still propagates.
    /// </summary>
    public bool DropTableIfExists(string tableName)
    {
        var result = false;
        if (TableExists(tableName))
        {
            DropTable(tableName);
            result = true;
        }

        return result;
    }

    public bool IndexExists(string indexName)
    {
        return DbObjektExists(indexName, "Indexes");
    }

    public void AddIndex(string tableName, string indexName, string fieldNames, bool uniq)
    {
        // When uniq is false the keyword is simply left out. fieldNames is a comma-separated
        // column list placed verbatim inside the parentheses, e.g. "A, B" gives ON T(A, B).
        var sql = $"CREATE {(uniq ? "UNIQUE" : "")} INDEX {indexName} ON {tableName}({fieldNames})";

        _database.Execute(sql, CommandType.Text);
    }

    /// <summary>
    /// The index name is looked up across the whole database, not per table, so an index with the
    /// same name on another table counts as existing and nothing is created.
    /// </summary>
    public bool AddIndexIfNotExists(string tableName, string indexName, string fieldNames, bool uniq)
    {
        if (!IndexExists(indexName))
        {
            AddIndex(tableName, indexName, fieldNames, uniq);
            return true;
        }

        return false;
    }

    public void DropIndex(string tableName, string indexName)
    {
        var sql = $"DROP INDEX [{indexName}] ON [{tableName}]";
        _database.Execute(sql, CommandType.Text);
    }

    /// <summary>
    /// Fetching at most one row is enough, because the filled DataTable carries the table's columns
    /// even when the table is empty. A missing table makes the query throw rather than return
    /// false.
    /// </summary>
    public bool ColumnExists(string tableName, string columnName)
    {
        var selectStatement = "select TOP 1 * from " + tableName;
        var columns = _database.GetDataTable(selectStatement, CommandType.Text);
        return columns.Columns.IndexOf(columnName) != -1;
    }

    /// <summary>
    /// Opens a schema-only reader, so no rows are read, and returns the ColumnSize of the first
    /// result column, e.g. 50 for a VarChar(50) field. Returns 0 when the provider gives no schema
    /// table; if fieldName lists several columns, only the first is reported.
    /// </summary>
    public int ColumnSize(string tableName, string fieldName)
    {
        var result = 0;
        var selectStatement = "Select " + fieldName + " from " + tableName;
        using var command = _database.GetCommand(selectStatement);
        using var reader = command.ExecuteReader(CommandBehavior.SchemaOnly);
        var columns = reader.GetSchemaTable();
        if (columns != null)
        {
            result = Convert.ToInt32(columns.Rows[0]["ColumnSize"]);
        }

        return result;
    }

    public bool AddColumnLongIfNotExists(string tableName, string fieldName)
    {
        if (!ColumnExists(tableName, fieldName))
        {
            AddColumnLong(tableName, fieldName, false, 0);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Changes the declared length in place with ALTER COLUMN, e.g. columnSize 100 gives
    /// VarChar(100), without the copy-and-recreate steps used for nullability below.
    /// </summary>
    public void SetTextColumnLength(string tableName, string fieldName, int columnSize)
    {
        var sql = string.Format("ALTER TABLE {0} ALTER COLUMN {1} VarChar({2})", tableName, fieldName, columnSize);

        _database.Execute(sql, CommandType.Text);
    }

    public void AddColumnText(string tableName, string fieldName, int columnSize)
    {
        var sql = string.Format("ALTER TABLE {0} ADD COLUMN {1} VarChar({2})", tableName, fieldName, columnSize);
        _database.Execute(sql, CommandType.Text);
    }

    public bool AddColumnTextIfNotExists(string tableName, string fieldName, int columnSize)
    {
        if (!ColumnExists(tableName, fieldName))
        {
            AddColumnText(tableName, fieldName, columnSize);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Rebuilds the column to change its nullability: values are copied into a temporary text
    /// column, the original is dropped and re-added as a plain VarChar with no NOT NULL, and the
    /// values are copied back before the temporary column is removed. The first copy must run
    /// before the drop, or the data would be lost. A temporary column left by an earlier
    /// interrupted run is dropped first, so AddColumnText does not hit a duplicate name.
    /// </summary>
    public void SetTextFieldToNullable(string tableName, string fieldName, int columnSize)
    {
        //Access spezial, damit Felder von "NOT NULL ''" nach "NULL" geändert werden können.   

        var tmpName = "aaaUpdate2018";

        if (ColumnExists(tableName, tmpName))
        {
            DropColumn(tableName, tmpName);
        }

        AddColumnText(tableName, tmpName, columnSize);
        var sql = "UPDATE " + tableName + " SET " + tmpName + " = " + fieldName;
        Execute(sql);

        //Spalte löschen und neu einfügen
        DropColumn(tableName, fieldName);
        AddColumnText(tableName, fieldName, columnSize);

        sql = "UPDATE " + tableName + " SET " + fieldName + " = " + tmpName;
        Execute(sql);
        DropColumn(tableName, tmpName);
    }

    /// <summary>
    /// Same rebuild as SetTextFieldToNullable, applied to an int column. Both the temporary column
    /// and the recreated one come from AddColumnInt with notNull false, so the new column accepts
    /// NULL.
    /// </summary>
    public void UpdateIntFieldToNullable(string tableName, string fieldName)
    {
        //Access spezial, damit Felder von "NOT NULL ''" nach "NULL" geändert werden können.   

        var tmpName = "aaaUpdate2024";

        if (ColumnExists(tableName, tmpName))
        {
            DropColumn(tableName, tmpName);
        }

        AddColumnInt(tableName, tmpName, false);
        var sql = "UPDATE " + tableName + " SET " + tmpName + " = " + fieldName;
        Execute(sql);

        //Spalte löschen und neu einfügen
        DropColumn(tableName, fieldName);
        AddColumnInt(tableName, fieldName, false);

        sql = "UPDATE " + tableName + " SET " + fieldName + " = " + tmpName;
        Execute(sql);
        DropColumn(tableName, tmpName);
    }


    /// <summary>
    /// DEFAULT is written only together with NOT NULL. notNull true with defaultValue 5 gives "Long
    /// NOT NULL DEFAULT 5"; notNull false ignores defaultValue and yields a plain nullable Long.
    /// </summary>
    public void AddColumnLong(string tableName, string fieldName, bool notNull, int defaultValue)
    {
        var notNullStr = notNull ? " NOT NULL" : "";
        var defaulValueStr = notNull ? $" DEFAULT {defaultValue}" : "";
        var sql = "ALTER TABLE " + tableName + " ADD COLUMN " + fieldName + " Long" + notNullStr + defaulValueStr;
        _database.Execute(sql, CommandType.Text);
    }

    public bool AddColumnIntIfNotExists(string tableName, string fieldName, bool notNull)
    {
        if (!ColumnExists(tableName, fieldName))
        {
            AddColumnInt(tableName, fieldName, notNull);
            return true;
        }

        return false;
    }

    /// <summary>
    /// With notNull, the default is written as the quoted literal '0'; without it the column is
    /// nullable and has no default. AddColumnDouble builds the same clause for a Double column.
    /// </summary>
    public void AddColumnInt(string tableName, string fieldName, bool notNull)
    {
        var notNullStr = notNull ? "NOT NULL DEFAULT '0'" : "";
        var sql = "ALTER TABLE " + tableName + " ADD COLUMN " + fieldName + " int " + notNullStr;
        _database.Execute(sql, CommandType.Text);
    }

    public void AddColumnDouble(string tableName, string fieldName, bool notNull)
    {
        var notNullStr = notNull ? "NOT NULL DEFAULT '0'" : "";
        var sql = "ALTER TABLE " + tableName + " ADD COLUMN " + fieldName + " Double " + notNullStr;
        _database.Execute(sql, CommandType.Text);
    }

    /// <summary>
    /// Unlike most IfNotExists methods, this one and the Bool, Date and Memo variants return
    /// nothing, so callers cannot tell whether a column was added.
    /// </summary>
    public void AddColumnDoubleIfNotExists(string tableName, string fieldName, bool notNull)
    {
        if (!ColumnExists(tableName, fieldName))
        {
            AddColumnDouble(tableName, fieldName, notNull);
        }
    }

    /// <summary>
    /// The column name defaults to "Id"; the added column is an autonumber that starts at 1 and
    /// steps by 1.
    /// </summary>
    public bool AddColumnIdentityIfNotExists(string tableName, string fieldName = "Id")
    {
        if (!ColumnExists(tableName, fieldName))
        {
            AddColumnIdentity(tableName, fieldName);
            return true;
        }

        return false;
    }

    public void AddColumnIdentity(string tableName, string columnName)
    {
        var sql = "ALTER TABLE " + tableName + " ADD COLUMN " + columnName + " Identity(1,1)";
        _database.Execute(sql, CommandType.Text);
    }


    /// <summary>
    /// The default is written as the literal true or false, and no NOT NULL clause is added.
    /// </summary>
    public void AddColumnBool(string tableName, string columnName, bool defaultValue)
    {
        var sql = $"ALTER TABLE {tableName} ADD COLUMN {columnName} yesno default {(defaultValue ? "true" : "false")}";
        _database.Execute(sql, CommandType.Text);
    }

    public void AddColumnBoolIfNotExists(string tableName, string columnName, bool defaultValue)
    {
        if (!ColumnExists(tableName, columnName))
        {
            AddColumnBool(tableName, columnName, defaultValue);
        }
    }

    /// <summary>
    /// With notNull false the column is declared NULL and defaultValue is ignored. With notNull
    /// true the default is formatted with the invariant culture as a date literal between # signs,
    /// in year/month/day order and without a time part.
    /// </summary>
    public void AddColumnDate(string tableName, string columnName, bool notNull = false, DateTime? defaultValue = null)
    {
        var dstr = defaultValue?.ToString("#yyyy/MM/dd#", CultureInfo.InvariantCulture) ?? "";
        var defaultDatumStr = notNull ? $"NOT NULL DEFAULT {dstr}" : "NULL";
        var sql = $"ALTER TABLE {tableName} ADD COLUMN {columnName} date {defaultDatumStr}";

        _database.Execute(sql, CommandType.Text);
    }

    public void AddColumnDateIfNotExists(string tableName, string columnName, bool notNull = false,
        DateTime? defaultValue = null)
    {
        if (!ColumnExists(tableName, columnName))
        {
            AddColumnDate(tableName, columnName, notNull, defaultValue);
        }
    }

    public void AddColumnMemo(string tableName, string columnName)
    {
        string sql = $"ALTER TABLE {tableName} ADD COLUMN {columnName} MEMO NULL";
        _database.Execute(sql, CommandType.Text);
    }

    public void AddColumnMemoIfNotExists(string tableName, string columnName)
    {
        if (!ColumnExists(tableName, columnName))
        {
            AddColumnMemo(tableName, columnName);
        }
    }

    /// <summary>
    /// Names are inserted bare here but bracketed in DropColumnIfExists, so only the latter accepts
    /// names with spaces or reserved words.
    /// </summary>
    public void DropColumn(string tableName, string columnName)
    {
        var sql = $"ALTER TABLE {tableName} DROP COLUMN {columnName}";
        _database.Execute(sql, CommandType.Text);
    }

    public bool DropColumnIfExists(string tableName, string columnName)
    {
        if (ColumnExists(tableName, columnName))
        {
            var sql = $"ALTER TABLE [{tableName}] DROP COLUMN [{columnName}]";
            _database.Execute(sql, CommandType.Text);
            return true;
        }

        return false;
    }


    /// <summary>
    /// The constraint belongs to tabName and points at foreignTabName's column. ondeleteCascade
    /// appends ON DELETE CASCADE; otherwise no delete rule is written.
    /// </summary>
    public void AddRelation(string tabName, string columnName, string foreignTabName, string foreignColumnName,
        string constraintName, bool ondeleteCascade = false)
    {
        var onDeleteStr = ondeleteCascade ? "ON DELETE CASCADE" : "";

        var sql = "ALTER TABLE " + tabName + " ADD CONSTRAINT " + constraintName + " FOREIGN KEY " +
                  $"({columnName}) REFERENCES " + foreignTabName + " (" + foreignColumnName + ") " + onDeleteStr;

        _database.Execute(sql, CommandType.Text);
    }

    public void DropRelation(string tableName, string name)
    {
        var sql = $"ALTER TABLE [{tableName}] DROP CONSTRAINT [{name}]";
        _database.Execute(sql, CommandType.Text);
    }

    /// <summary>
    /// Reads the Foreign_Keys rowset with a single null restriction, which means no filtering.
    /// FK_NAME is compared by exact, case-sensitive equality, and a null rowset yields false.
    /// </summary>
    public bool RelationExists(string name)
    {
        var restrictions = new object[] { null };
        var relationsTable = _connection.GetOleDbSchemaTable(OleDbSchemaGuid.Foreign_Keys, restrictions);
        return relationsTable?.Rows.Cast<DataRow>().Any(dataRow => (string)dataRow["FK_NAME"] == name) == true;
    }

    /// <summary>
    /// type selects the schema collection ("Tables", "Views" or "Indexes"), and the name is passed
    /// as the third restriction, which holds the object name in those collections. Catalog and
    /// schema stay null. A null result or zero rows means false.
    /// </summary>
    private bool DbObjektExists(string objektName, string type)
    {
        var restrictions = new[] { null, null, objektName };
        var schema = _connection.GetSchema(type, restrictions);
        return schema?.Rows.Count > 0;
    }

    /// <summary>
    /// Reads every foreign key from a connection fetched again from Database and throws
    /// ApplicationException when no rowset comes back. The rowset has one row per key column, so
    /// rows are grouped by constraint name and table and only the first row of each group is used.
    /// That way a two-column key is dropped once, not twice. Constraints on tables whose name
    /// starts with MSys are left alone.
    /// </summary>
    public void DropAllRelations()
    {
        var restrictions = new object[3];
        var relTable = ((OleDbConnection)Database.GetConnection()).GetOleDbSchemaTable(OleDbSchemaGuid.Foreign_Keys,
            restrictions);

        if (relTable == null)
        {
            throw new ApplicationException("Kann nicht DbSchemaTable bekommen!");
        }

        foreach (var fkTable in relTable.Rows.Cast<DataRow>()
                     .GroupBy(r => new { Fk = (string)r["FK_NAME"], Tab = (string)r["FK_TABLE_NAME"] })
                     .Select(g => g.First()))
        {
            var fkName = (string)fkTable["FK_NAME"];
            var tableName = (string)fkTable["FK_TABLE_NAME"];
            if (!tableName.StartsWith("MSys"))
            {
                DropRelation(tableName, fkName);
            }
        }
    }

    /// <summary>
    /// Uses the same grouping as DropAllRelations but keeps only constraints whose FK_TABLE_NAME
    /// equals tableName exactly and case-sensitively, i.e. keys declared on that table. Keys on
    /// other tables that reference it are not dropped.
    /// </summary>
    public void DropRelations(string tableName)
    {
        var restrictions = new object[3];
        var relTable = ((OleDbConnection)Database.GetConnection()).GetOleDbSchemaTable(OleDbSchemaGuid.Foreign_Keys,
            restrictions);

        if (relTable == null)
        {
            throw new ApplicationException("Kann nicht DbSchemaTable bekommen!");
        }


        foreach (var fkTable in relTable.Rows.Cast<DataRow>()
                     .GroupBy(r => new { Fk = (string)r["FK_NAME"], Tab = (string)r["FK_TABLE_NAME"] })
                     .Select(g => g.First()))
        {
            var fkName = (string)fkTable["FK_NAME"];
            var tname = (string)fkTable["FK_TABLE_NAME"];
            if (tname == tableName)
            {
                DropRelation(tname, fkName);
            }
        }
    }
}
