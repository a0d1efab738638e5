/*
 * Adds a nullable date column Bezugsdatum to the Vorlagen table when it is missing; Update returns
 * true only when it changed the schema.
 */
using Lib.Annotations;
using Lib.DB;

namespace Lib.DB.Update;

public class DbUpdateManagerVorlagen
{
    [NotNull] private readonly Database _database;

    public DbUpdateManagerVorlagen([NotNull] Database database)
    {
        _database = database;
    }

    public bool Update()
    {
        var result = false;
        var db = new DbDefinition(_database);
        var tbl = "Vorlagen";
        var col = "Bezugsdatum";
        if (!db.ColumnExists(tbl, col))
        {
            db.AddColumnDate(tbl, col);
            result = true;
        }

        return result;
    }
}
