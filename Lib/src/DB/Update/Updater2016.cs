/*
 * Runs the 2016 update steps for a given current version inside one transaction on the shared
 * Database. Each step runs only when currentVersion sorts strictly before its number, so a
 * database already at '2016.00.0005' skips step 0005. The steps delegate to Update2016 methods,
 * and step 0005 first adds IstWohnung to [Sonstig - Objekttyp]. Any exception rolls back all steps
 * together and is rethrown.
 */
using System;
using System.Data;
using Lib.Extensions;

namespace Lib.DB.Update
{
    class Updater2016
    {
        private readonly Database _database;

        public Updater2016(Database database)
        {
            _database = database;
        }

        /// <summary>
        /// Strict &lt; treats the passed version as already applied. For example, '2016.00.0006'
        /// skips 0005 and 0006 and runs 0007 and 0008. This method writes the version number only
        /// after steps 0007 and 0008.
        /// </summary>
        public void Update(string currentVersion)
        {
            _database.BeginTransaction();
            try
            {
                if (string.Compare(currentVersion, "2016.00.0005", StringComparison.Ordinal) < 0)
                {
                    UpdateTo0005(_database);
                }
                if (string.Compare(currentVersion, "2016.00.0006", StringComparison.Ordinal) < 0)
                {
                    UpdateTo0006(_database);
                }
                if (string.Compare(currentVersion, "2016.00.0007", StringComparison.Ordinal) < 0)
                {
                    UpdateTo0007(_database);
                    _database.Execute("Update System set Versionsnummer = '2016.00.0007'", CommandType.Text);
                }
                if (string.Compare(currentVersion, "2016.00.0008", StringComparison.Ordinal) < 0)
                {
                    UpdateTo0008(_database);
                    _database.Execute("Update System set Versionsnummer = '2016.00.0008'", CommandType.Text);
                }
                _database.Commit();
            }
            catch (System.Exception)
            {
                _database.Rollback();
                throw;
            }
        }

        private void UpdateTo0006(Database db)
        {
            Update2016.Update006(db);
        }

        private void UpdateTo0007(Database db)
        {
            Update2016.Update007(db);
        }

        private void UpdateTo0008(Database db)
        {
            Update2016.Update008(db);
        }

        private void UpdateTo0005(Database db)
        {
            // Datenbankanpassungen wenn die Datenbank direkt in DB angelegt wurde
            UpdateTabelleObjekttypen(db);
            Update2016.Update005(db);
        }

        private void UpdateTabelleObjekttypen(Database db)
         {
             var dbDef = new DbDefinition(db);
             string tableName = "[Sonstig - Objekttyp]";
             string fieldName = "IstWohnung";
             // IstWohnung is added only when it is missing, and then every existing row is set to
             // true. If the column already exists, its values are left untouched.
             if (dbDef.ColumnExists(tableName,fieldName) == false)
             {
                dbDef.AddColumnBool(tableName, fieldName, true);
                string sql = "Update " + tableName + " set " + fieldName + " = true";
                db.Execute(sql, CommandType.Text);
             }
         }
    }
}
