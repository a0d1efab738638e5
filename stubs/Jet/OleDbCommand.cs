// Stand-in for System.Data.OleDb.OleDbCommand (Jet provider): translates the Jet SQL text into
// SQLite SQL (JetSql) and runs it on the connection's file, binding the parameters by position.
using System.Data.Common;
using System.Linq;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public sealed class OleDbCommand : DbCommand
	{
		private string _commandText = "";
		private OleDbConnection _verbindung;
		private OleDbTransaction _transaktion;
		private int _parameterAnzahl;

		public OleDbCommand()
		{
		}

		public OleDbCommand(string cmdText) => CommandText = cmdText;

		public OleDbCommand(string cmdText, OleDbConnection connection)
		{
			CommandText = cmdText;
			Connection = connection;
		}

		public override string CommandText
		{
			get => _commandText;
			set => _commandText = value ?? "";
		}

		/// <summary>
		/// CommandTimeout takes any value here, even a negative one, and no execution uses it;
		/// OleDbCommand throws ArgumentException for a value below zero.
		/// </summary>
		public override int CommandTimeout { get; set; } = 30;
		public override CommandType CommandType { get; set; } = CommandType.Text;
		public override bool DesignTimeVisible { get; set; } = true;
		public override UpdateRowSource UpdatedRowSource { get; set; } = UpdateRowSource.Both;

		public new OleDbConnection Connection
		{
			get => _verbindung;
			set => _verbindung = value;
		}

		protected override DbConnection DbConnection
		{
			get => _verbindung;
			set => _verbindung = (OleDbConnection)value;
		}

		public new OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

		protected override DbParameterCollection DbParameterCollection => Parameters;

		public new OleDbTransaction Transaction
		{
			get => _transaktion;
			set => _transaktion = value;
		}

		protected override DbTransaction DbTransaction
		{
			get => _transaktion;
			set => _transaktion = (OleDbTransaction)value;
		}

		internal OleDbConnection Verbindung =>
			_verbindung?.State == ConnectionState.Open ? _verbindung : throw new InvalidOperationException("Der Befehl erfordert eine geöffnete Verbindung.");

		/// <summary>
		/// Does nothing in this stub, while OleDbCommand asks the provider to cancel the command
		/// that is running.
		/// </summary>
		public override void Cancel()
		{
		}

		/// <summary>
		/// Does nothing and checks nothing here, unlike OleDbCommand, which prepares the command on
		/// the provider and throws InvalidOperationException when the connection is not set or not
		/// open.
		/// </summary>
		public override void Prepare()
		{
		}

		public new OleDbParameter CreateParameter() => new OleDbParameter();

		protected override DbParameter CreateDbParameter() => CreateParameter();

		public override int ExecuteNonQuery()
		{
			var ergebnis = 0;
			foreach (var schritt in Schritte())
				ergebnis = schritt.Aktion != null ? schritt.Aktion(this) : FühreAusIntern(schritt.Sql);
			return ergebnis;
		}

		public override object ExecuteScalar()
		{
			using (var leser = ExecuteReader())
				return leser.Read() && leser.FieldCount > 0 ? leser.GetValue(0) : null;
		}

		public new OleDbDataReader ExecuteReader() => ExecuteReader(CommandBehavior.Default);

		public new OleDbDataReader ExecuteReader(CommandBehavior behavior) => (OleDbDataReader)ExecuteDbDataReader(behavior);

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			var schritte = Schritte();
			foreach (var schritt in schritte.Take(schritte.Count - 1))
				if (schritt.Aktion != null) schritt.Aktion(this); else FühreAusIntern(schritt.Sql);
			var letzter = schritte.Last();
			if (letzter.Aktion != null)
			{
				letzter.Aktion(this);
				return new OleDbDataReader(LeseIntern("SELECT 1 WHERE 0", behavior & ~CommandBehavior.CloseConnection), Verbindung, behavior);
			}
			return new OleDbDataReader(LeseIntern(letzter.Sql, behavior & ~CommandBehavior.CloseConnection), Verbindung, behavior);
		}

		private System.Collections.Generic.List<JetSchritt> Schritte()
		{
			var text = CommandType == CommandType.TableDirect ? "SELECT * FROM [" + CommandText + "]" : CommandText;
			var schritte = JetSql.Übersetze(text, Verbindung, out _parameterAnzahl);
			if (_parameterAnzahl > Parameters.Count)
				throw new InvalidOperationException("Für mindestens einen erforderlichen Parameter wurden keine Werte angegeben.");
			return schritte;
		}

		private SqliteCommand Befehl(string sql)
		{
			var cmd = Verbindung.Befehl(sql);
			for (var i = 0; i < _parameterAnzahl; i++)
				cmd.Parameters.Add(new SqliteParameter("@p" + i, JetWerte.ZumSpeichern(Parameters[i].Value)));
			return cmd;
		}

		/// <summary>Runs SQLite SQL with this command's parameters; an INSERT into a table with a counter sets @@IDENTITY.</summary>
		internal int FühreAusIntern(string sql)
		{
			int anzahl;
			using (var cmd = Befehl(sql))
				anzahl = cmd.ExecuteNonQuery();
			var t = JetTokenizer.Zerlege(sql, true);
			if (anzahl > 0 && t.Count > 2 && t[0].Ist("INSERT") && t[1].Ist("INTO"))
			{
				var v = Verbindung;
				var tabelle = v.Liste("SELECT sql FROM sqlite_master WHERE type = 'table' AND name = @p0 COLLATE NOCASE", t[2].Wert).FirstOrDefault();
				if (tabelle != null && tabelle.IndexOf("AUTOINCREMENT", StringComparison.OrdinalIgnoreCase) >= 0)
					v.LetzteIdentität = Convert.ToInt64(v.Liste("SELECT last_insert_rowid()").Single());
			}
			return anzahl;
		}

		internal SqliteDataReader LeseIntern(string sql, CommandBehavior behavior = CommandBehavior.Default)
		{
			var cmd = Befehl(sql);
			return cmd.ExecuteReader(behavior);
		}
	}
}
