// Stand-in for System.Data.OleDb.OleDbConnection with the Jet provider: opens the file named by
// "Data Source=" in the Jet connection string as an SQLite database (Mono.Data.Sqlite), with
// Jet's relations enforced, and answers the schema questions that Jet answers.
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public sealed class OleDbConnection : DbConnection
	{
		private string _connectionString = "";
		private SqliteConnection _sqlite;
		private readonly List<OleDbDataReader> _leser = new List<OleDbDataReader>();

		static OleDbConnection()
		{
			JetFunktion.Registriere();
		}

		public OleDbConnection()
		{
		}

		public OleDbConnection(string connectionString)
		{
			ConnectionString = connectionString;
		}

		/// <summary>
		/// Any text is taken here, and a missing Provider key is never noticed, because Open uses
		/// only Data Source; OleDbConnection refuses a connection string without a Provider.
		/// </summary>
		public override string ConnectionString
		{
			get => _connectionString;
			set => _connectionString = value ?? "";
		}

		public override string Database => "";

		public override string DataSource => Wert("Data Source") ?? "";

		public string Provider => Wert("Provider") ?? "";

		/// <summary>
		/// This is a fixed text even while the connection is closed; OleDbConnection gives the
		/// provider's version and throws InvalidOperationException when the connection is closed.
		/// </summary>
		public override string ServerVersion => "04.00.0000";

		public override ConnectionState State => _sqlite == null ? ConnectionState.Closed : ConnectionState.Open;

		internal SqliteConnection Sqlite => _sqlite ?? throw new InvalidOperationException("Die Verbindung ist nicht geöffnet.");

		internal OleDbTransaction Transaktion { get; set; }

		/// <summary>The value that @@IDENTITY gives: the last counter value an INSERT produced.</summary>
		internal long LetzteIdentität { get; set; }

		/// <summary>Value of a key in the connection string; the last one counts.</summary>
		private string Wert(string schlüssel)
		{
			string ergebnis = null;
			foreach (var teil in Teile(_connectionString))
			{
				var gleich = teil.IndexOf('=');
				if (gleich > 0 && string.Equals(teil.Substring(0, gleich).Trim(), schlüssel, StringComparison.OrdinalIgnoreCase))
					ergebnis = teil.Substring(gleich + 1).Trim().Trim('"', '\'');
			}
			return ergebnis;
		}

		private static IEnumerable<string> Teile(string s)
		{
			var start = 0;
			char? zitat = null;
			for (var i = 0; i < s.Length; i++)
			{
				if (zitat != null) { if (s[i] == zitat) zitat = null; }
				else if (s[i] == '"' || s[i] == '\'') zitat = s[i];
				else if (s[i] == ';') { yield return s.Substring(start, i - start); start = i + 1; }
			}
			yield return s.Substring(start);
		}

		public override void Open()
		{
			if (_sqlite != null)
				throw new InvalidOperationException("Die Verbindung ist bereits geöffnet.");
			var pfad = DataSource;
			// A missing file gives FileNotFoundException in this stub, while OleDbConnection
			// reports it as an OleDbException.
			if (!File.Exists(pfad))
				throw new FileNotFoundException($"Die Datei '{pfad}' wurde nicht gefunden.", pfad);
			var builder = new SqliteConnectionStringBuilder { DataSource = pfad, FailIfMissing = true };
			var sqlite = new SqliteConnection(builder.ConnectionString);
			sqlite.Open();
			_sqlite = sqlite;
			Ausführen("PRAGMA foreign_keys = ON");
			Ausführen("PRAGMA busy_timeout = 2000");
		}

		public override void Close()
		{
			if (_sqlite == null)
				return;
			foreach (var leser in _leser.ToList())
				leser.Close();
			// Jet drops a transaction that is still open when the connection closes.
			Transaktion?.Rollback();
			_sqlite.Close();
			_sqlite.Dispose();
			_sqlite = null;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Close();
			base.Dispose(disposing);
		}

		public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();

		public new OleDbTransaction BeginTransaction() => (OleDbTransaction)BeginDbTransaction(IsolationLevel.ReadCommitted);

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			if (Transaktion != null)
				throw new InvalidOperationException("OleDbConnection unterstützt keine parallelen Transaktionen.");
			Transaktion = new OleDbTransaction(this, Sqlite.BeginTransaction(), isolationLevel);
			return Transaktion;
		}

		public new OleDbCommand CreateCommand() => new OleDbCommand { Connection = this };

		protected override DbCommand CreateDbCommand() => CreateCommand();

		/// <summary>The provider keeps no pool here; nothing is held after Close.</summary>
		public static void ReleaseObjectPool()
		{
		}

		internal void Angemeldet(OleDbDataReader leser) => _leser.Add(leser);

		internal void Abgemeldet(OleDbDataReader leser) => _leser.Remove(leser);

		internal SqliteCommand Befehl(string sql, params object[] werte)
		{
			var cmd = Sqlite.CreateCommand();
			cmd.CommandText = sql;
			cmd.Transaction = Transaktion?.Sqlite;
			for (var i = 0; i < werte.Length; i++)
				cmd.Parameters.Add(new SqliteParameter("@p" + i, JetWerte.ZumSpeichern(werte[i])));
			return cmd;
		}

		internal int Ausführen(string sql, params object[] werte)
		{
			using (var cmd = Befehl(sql, werte))
				return cmd.ExecuteNonQuery();
		}

		/// <summary>First column of every row, as text.</summary>
		internal List<string> Liste(string sql, params object[] werte)
		{
			var ergebnis = new List<string>();
			using (var cmd = Befehl(sql, werte))
			using (var leser = cmd.ExecuteReader())
				while (leser.Read())
					ergebnis.Add(leser.IsDBNull(0) ? null : Convert.ToString(leser.GetValue(0), Globalization.CultureInfo.InvariantCulture));
			return ergebnis;
		}

		#region Schema

		/// <summary>"Tables", "Views" and "Indexes", with Jet's restrictions (catalog, schema, name, ...).</summary>
		public override DataTable GetSchema(string collectionName, string[] restrictionValues)
		{
			string Einschränkung(int i) => restrictionValues != null && restrictionValues.Length > i ? restrictionValues[i] : null;
			bool Passt(string wert, string einschränkung) => einschränkung == null || string.Equals(wert, einschränkung, StringComparison.OrdinalIgnoreCase);

			var tabelle = new DataTable(collectionName);
			// Only Tables, Views and Indexes are answered, with only the columns added below;
			// OleDbConnection.GetSchema also knows collections such as MetaDataCollections and
			// Columns, and gives more columns.
			switch (collectionName?.ToUpperInvariant())
			{
				case "TABLES":
				case "VIEWS":
					var nurViews = collectionName.Equals("Views", StringComparison.OrdinalIgnoreCase);
					foreach (var spalte in new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "TABLE_TYPE" })
						tabelle.Columns.Add(spalte, typeof(string));
					foreach (var (name, typ) in Objekte())
					{
						var art = typ == "view" ? "VIEW" : "TABLE";
						if ((!nurViews || art == "VIEW") && Passt(name, Einschränkung(2)) && (nurViews || Passt(art, Einschränkung(3))))
							tabelle.Rows.Add(null, null, name, art);
					}
					return tabelle;
				case "INDEXES":
					foreach (var spalte in new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "INDEX_NAME", "UNIQUE" })
						tabelle.Columns.Add(spalte, spalte == "UNIQUE" ? typeof(bool) : typeof(string));
					using (var cmd = Befehl("SELECT m.name, m.tbl_name, l.\"unique\" FROM sqlite_master m JOIN pragma_index_list(m.tbl_name) l ON l.name = m.name WHERE m.type = 'index' AND m.name NOT LIKE 'sqlite%'"))
					using (var leser = cmd.ExecuteReader())
						while (leser.Read())
							if (Passt(leser.GetString(0), Einschränkung(2)) && Passt(leser.GetString(1), Einschränkung(4)))
								tabelle.Rows.Add(null, null, leser.GetString(1), leser.GetString(0), Convert.ToInt64(leser.GetValue(2)) != 0);
					return tabelle;
				default:
					throw new ArgumentException($"Die Schemaauflistung '{collectionName}' ist nicht definiert.");
			}
		}

		public override DataTable GetSchema(string collectionName) => GetSchema(collectionName, null);

		private IEnumerable<(string Name, string Typ)> Objekte()
		{
			using (var cmd = Befehl("SELECT name, type FROM sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite%' ORDER BY name"))
			using (var leser = cmd.ExecuteReader())
				while (leser.Read())
					yield return (leser.GetString(0), leser.GetString(1));
		}

		/// <summary>Jet's relations: OleDbSchemaGuid.Foreign_Keys, restricted by PK_TABLE_NAME (2) and FK_TABLE_NAME (5).</summary>
		public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
		{
			// Only Foreign_Keys is answered, and any other Guid throws ArgumentException;
			// OleDbConnection answers the other schema Guids its provider supports, such as Tables
			// and Columns.
			if (schema != OleDbSchemaGuid.Foreign_Keys)
				throw new ArgumentException($"Das Schema {schema} wird nicht unterstützt.");
			string Einschränkung(int i) => restrictions != null && restrictions.Length > i ? restrictions[i] as string : null;
			bool Passt(string wert, string einschränkung) => einschränkung == null || string.Equals(wert, einschränkung, StringComparison.OrdinalIgnoreCase);

			var tabelle = new DataTable("Foreign_Keys");
			foreach (var spalte in new[] { "PK_TABLE_CATALOG", "PK_TABLE_SCHEMA", "PK_TABLE_NAME", "PK_COLUMN_NAME", "FK_TABLE_CATALOG", "FK_TABLE_SCHEMA", "FK_TABLE_NAME", "FK_COLUMN_NAME" })
				tabelle.Columns.Add(spalte, typeof(string));
			tabelle.Columns.Add("ORDINAL", typeof(long));
			foreach (var spalte in new[] { "UPDATE_RULE", "DELETE_RULE", "PK_NAME", "FK_NAME" })
				tabelle.Columns.Add(spalte, typeof(string));
			tabelle.Columns.Add("DEFERRABILITY", typeof(short));
			foreach (var fk in JetDdl.Fremdschlüssel(this))
				if (Passt(fk.Ziel, Einschränkung(2)) && Passt(fk.Tabelle, Einschränkung(5)))
					tabelle.Rows.Add(null, null, fk.Ziel, fk.ZielSpalte, null, null, fk.Tabelle, fk.Spalte, (long)fk.Nr, fk.Update, fk.Delete, "PrimaryKey", fk.Name, (short)3);
			return tabelle;
		}

		#endregion
	}
}
