// Stand-in for System.Data.OleDb.OleDbTransaction (Jet provider): an SQLite transaction on the
// connection's file; DDL inside it is rolled back with it, as in Jet.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public sealed class OleDbTransaction : DbTransaction
	{
		private OleDbConnection _verbindung;
		private readonly IsolationLevel _isolationLevel;

		internal OleDbTransaction(OleDbConnection verbindung, SqliteTransaction sqlite, IsolationLevel isolationLevel)
		{
			_verbindung = verbindung;
			Sqlite = sqlite;
			_isolationLevel = isolationLevel;
		}

		internal SqliteTransaction Sqlite { get; private set; }

		public new OleDbConnection Connection => _verbindung;

		protected override DbConnection DbConnection => _verbindung;

		public override IsolationLevel IsolationLevel => _isolationLevel;

		public override void Commit() => Beende(true);

		public override void Rollback() => Beende(false);

		private void Beende(bool commit)
		{
			if (Sqlite == null)
				throw new InvalidOperationException("Die Transaktion ist bereits abgeschlossen.");
			if (commit)
				Sqlite.Commit();
			else
				Sqlite.Rollback();
			Sqlite.Dispose();
			Sqlite = null;
			_verbindung.Transaktion = null;
			_verbindung = null;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && Sqlite != null)
				Rollback();
			base.Dispose(disposing);
		}
	}
}
