// Stand-in for the JRO.JetEngine COM class (Jet Replication Objects) that compacts a Jet file into
// a new one: the SQLite file is written anew, compacted, with VACUUM INTO.
using System.Data.OleDb;
using System.IO;

namespace JRO
{
	public class JetEngine
	{
		/// <summary>Both arguments are Jet connection strings; the target file must not exist yet.</summary>
		public void CompactDatabase(string SourceConnection, string Destconnection)
		{
			var ziel = new OleDbConnection(Destconnection).DataSource;
			if (File.Exists(ziel))
				throw new IOException($"Die Datenbank '{ziel}' existiert bereits.");
			using (var quelle = new OleDbConnection(SourceConnection))
			{
				quelle.Open();
				quelle.Ausführen("VACUUM INTO @p0", ziel);
			}
		}
	}
}
