/*
 * Wraps one OLE DB connection to a Jet database file with command, reader, table, scalar and
 * transaction helpers, and manages the application's current database through a static factory.
 * Database serializes its operations on one lock shared by all instances, attaches any open
 * transaction to each command it builds, and refuses writes through Execute while a version flag
 * or a reason text is set. DatabaseFactory keeps a registry of the databases it created, keyed by
 * Id, and each one leaves it when it raises DisposeEvent. Switching the current database asks
 * every instance to be released, waits until the registry is empty, then opens the new file and
 * runs its schema update. If that update asks for it, the file is compacted and opened again.
 */
using System;
using System.Configuration;
using System.Data;
using Lib.Annotations;
using Lib.Events;

namespace Lib.DB
{
	public class Database : IDisposable
	{
		/// <summary>
		/// Static counter shared by all instances; each constructor increments it before assigning
		/// Id, so the first database gets Id 1 and later ones count up from there.
		/// </summary>
		private static int _zähler;
		/// <summary>
		/// Pending local transaction, or null; GetCommand and GetScalar attach it to every command,
		/// and Commit, Rollback and Dispose reset it to null.
		/// </summary>
		private IDbTransaction _transaction;
		private bool _isDisposed;
		private IDbConnection _connection;
		/// <summary>
		/// Static, so this one lock serializes Open, Close, transactions, Execute, readers and
		/// tables across every Database instance, not just per connection.
		/// </summary>
		[NotNull]
		private static readonly object _Sync = new object();

		/// <summary>
		/// Static events raised for every instance, with the database as sender, after the
		/// transaction state has changed.
		/// </summary>
		public static event EventHandler<EventArgs> TransactionBegin;
		public static event EventHandler<EventArgs> TransactionRollback;
		public static event EventHandler<EventArgs> TransactionCommit;

		private const string _DefaultProvider = "Microsoft.Jet.OLEDB.4.0";
		/// <summary>
		/// Raised at the end of each Dispose call; DatabaseFactory listens here to remove the
		/// instance from its registry.
		/// </summary>
		public event EventHandler<EventArgs> DisposeEvent;

		/// <summary>
		/// Raised when the factory requests that all databases be released, so whoever holds this
		/// instance can dispose it.
		/// </summary>
		public event EventHandler<EventArgs> DisposeMe;

		/// <summary>
		/// The connection is created but not opened, so callers must call Open before running
		/// commands; the factory subscription made here is undone in Dispose.
		/// </summary>
		public Database([NotNull] string providerName, [NotNull] string pathToDatabase)
		{
			PathToDatabase = pathToDatabase;
			string s = GetConnectionString(pathToDatabase, providerName);
			Connection = new System.Data.OleDb.OleDbConnection(s);
			AddEvents();
			Id = ++_zähler;
			Logger.Log($"Database mit Path={pathToDatabase}, id={Id} created");
		}

		[NotNull]
		private IDbConnection Connection
		{
			// Checked before the null test, so after Dispose every member that goes through this
			// property throws, even though _connection has been set to null.
			get
			{
				if (_isDisposed)
					throw new Exception("Datenbank ist disposed!");

				return _connection ?? throw new NullReferenceException("Connection");
			}
			set => _connection = value;
		}

		/// <summary>
		/// Set by PleaseDispose or by a factory release request; this class only sets it and leaves
		/// acting on it to the holder.
		/// </summary>
		public bool DisposePlease { get; private set; }

		public void PleaseDispose()
		{
			Logger.Log("Database.PleaseDispose()");
			DisposePlease = true;
		}

		/// <summary>
		/// Handler for DatabaseFactory.DisposeDbAngefordert; it disposes nothing itself and only
		/// forwards the request to the holder via DisposeMe.
		/// </summary>
		private void DatabaseFactory_DisposeDb(object sender, EventArgs e)
		{
			DisposePlease = true;
			DisposeMe?.Invoke(this, EventArgs.Empty);
		}

		public Database([NotNull] string pathToDatabase)
			: this(_DefaultProvider, pathToDatabase) { }

		private void AddEvents()
		{
			DatabaseFactory.DisposeDbAngefordert += DatabaseFactory_DisposeDb;
		}

		private void RemoveEvents()
		{
			DatabaseFactory.DisposeDbAngefordert -= DatabaseFactory_DisposeDb;
		}

		public int Id { get; }

		public bool IsDisposed => _isDisposed;

		/// <summary>
		/// DbVersionIstNeuerAlsErwartet
		/// </summary>
		public bool DbVersionIstNeuerAlsErwartet { get; set; }

		/// <summary>
		/// When not empty, Execute throws an ApplicationException with this text, so writes are
		/// refused while reads through GetDataReader and GetDataTable still work.
		/// </summary>
		public string LesemodulGrund { get; set; }

		/// <summary>
		/// Builds a Jet OLE DB connection string from provider and data source; for "a.mdb" with
		/// the default provider it begins "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=a.mdb;",
		/// with the path inserted as is, without quoting.
		/// </summary>
		[NotNull]
		public static string GetConnectionString(string pathToDatabase, string providerName = _DefaultProvider)
		{
			string s = "";
			var x = "Provider=" + providerName + ";" + s + "Data Source=" + pathToDatabase + ";Jet OLEDB:Database Password=DB_PASSWORD_PLACEHOLDER;";
			return x;
		}

		[NotNull]
		public string PathToDatabase { get; }

		public IDbCommand GetCommand(string sql)
		{
			return GetCommand(sql, CommandType.Text);
		}

		public IDbCommand GetCommand(string sql, CommandType commandType)
		{
			return GetCommand(sql, commandType, null);
		}

		/// <summary>
		/// Builds a command on this connection without executing it; the caller owns and disposes
		/// it. The current transaction is attached because OleDb rejects commands on a connection
		/// with a pending local transaction unless they carry it.
		/// </summary>
		[NotNull]
		public IDbCommand GetCommand(string sql, CommandType commandType, params System.Data.Common.DbParameter[] parameters)
		{
			IDbCommand result = Connection.CreateCommand();
			result.CommandText = sql;
			result.CommandType = commandType;
			result.Transaction = _transaction;

			// A null array, as passed by the shorter overloads, means no parameters; an empty
			// array adds none but still goes through the OleDbCommand call below.
			if (parameters != null)
			{
				if (result.Parameters == null)
				{
					throw new NullReferenceException("Command.Parameters is null!");
				}

				// Parameters are added in array order; the cast that follows succeeds because the
				// constructor always creates an OleDbConnection, whose commands are OleDbCommands.
				for (int i = 0; i < parameters.Length; i++)
					result.Parameters.Add(parameters[i]);
				((System.Data.OleDb.OleDbCommand)result).SortNamedParameters();
			}

			return result;
		}

		/// <summary>
		/// Runs the text as CommandType.Text and, unlike Execute, without taking the lock. A query
		/// with no rows returns null and throws here, while a database NULL arrives as DBNull and
		/// is returned.
		/// </summary>
		[NotNull]
		public object GetScalar(string sql)
		{
			IDbCommand result = Connection.CreateCommand();
			result.CommandText = sql;
			result.Transaction = _transaction;

			object x = result.ExecuteScalar();
			if (x == null)
				throw new NullReferenceException("cmd.ExecuteScalar von '" + sql + "' ergibt null!");

			return x;
		}

		/// <summary>
		/// Parses the scalar's text and returns 0 when it is not an integer: DBNull gives "" and
		/// "2.5" fails to parse, so both yield 0 instead of an exception.
		/// </summary>
		public int GetScalarAsInt(string sql)
		{
			int.TryParse(GetScalar(sql).ToString(), out var result);
			return result;
		}

		public int Execute(string sql, CommandType commandType = CommandType.Text)
		{
			return Execute(sql, commandType, null);
		}

		/// <summary>
		/// The two guards run before the lock, so a refused write throws without touching the
		/// connection. Returns the affected row count reported by ExecuteNonQuery.
		/// </summary>
		public int Execute(string sql, CommandType commandType, params System.Data.Common.DbParameter[] parameters)
		{
			if (DbVersionIstNeuerAlsErwartet)
				throw new ApplicationException(@"Die Datenbankversion ist neuer als Ihre Programmversion. Bitte aktualisieren Sie ihre Programmversion.");

			if (!string.IsNullOrEmpty(LesemodulGrund))
				throw new ApplicationException(LesemodulGrund);

			lock (_Sync)
			{
				IDbCommand tmp = GetCommand(sql, commandType, parameters);
				var affRows = tmp.ExecuteNonQuery();
				tmp.Dispose();

				return int.Parse(affRows.ToString(System.Globalization.CultureInfo.InvariantCulture));
			}
		}

		[NotNull]
		public IDataReader GetDataReader(string sql)
		{
			return GetDataReader(sql, CommandType.Text);
		}

		public IDataReader GetDataReader(string sql, CommandType commandType)
		{
			return GetDataReader(sql, commandType, null);
		}

		/// <summary>
		/// The command is disposed before the reader is returned and the lock is released on return
		/// while the reader stays open; the caller must dispose the reader.
		/// </summary>
		[NotNull]
		public IDataReader GetDataReader(string sql, CommandType commandType, params System.Data.Common.DbParameter[] parameters)
		{
			lock (_Sync)
			{
				IDbCommand tmp = GetCommand(sql, commandType, parameters);
				IDataReader result = tmp.ExecuteReader();
				tmp.Dispose();

				if (result == null)
					throw new NullReferenceException("cmd.ExecuteReader von '" + sql + "' ergibt null!");

				return result;
			}
		}

		/// <summary>
		/// A null value becomes DBNull.Value so it is sent as SQL NULL; the DbType decides how
		/// OleDb converts the value.
		/// </summary>
		public System.Data.Common.DbParameter GetParameter(string paramName, DbType type, object value)
		{
			var result = new System.Data.OleDb.OleDbParameter { DbType = type, ParameterName = paramName, Value = value ?? DBNull.Value };
			return result;
		}

		public DataTable GetDataTable(string sql, CommandType commandType = CommandType.Text)
		{
			return GetDataTable(sql, commandType, null);
		}

		/// <summary>
		/// Fill puts the first result set into a new table, which is removed from the temporary
		/// DataSet before return so the caller can add it to another DataSet; a query with no rows
		/// still yields a table with its columns.
		/// </summary>
		public DataTable GetDataTable(string sql, CommandType commandType, params System.Data.Common.DbParameter[] parameters)
		{
			lock (_Sync)
			{
				var dataSet = new DataSet();
				var x = GetDataAdapter(sql, commandType, parameters);
				x.Fill(dataSet);
				DataTable result = dataSet.Tables[0];
				dataSet.Tables.RemoveAt(0);
				return result;
			}
		}

		/// <summary>
		/// The adapter only gets a SelectCommand, so it can fill but not write changes back.
		/// </summary>
		[NotNull]
		private IDbDataAdapter GetDataAdapter(string sql, CommandType commandType, params System.Data.Common.DbParameter[] parameters)
		{
			IDbCommand tmp = GetCommand(sql, commandType, parameters);
			var result = new System.Data.OleDb.OleDbDataAdapter();
			if (result == null)
				throw new ApplicationException("Kann nicht mit der sql='" + sql + "' kein DataAdapter erstellen!");

			((IDbDataAdapter)result).SelectCommand = tmp;
			return result;
		}

		/// <summary>
		/// Gives internal callers the raw connection; it still throws once this instance is
		/// disposed.
		/// </summary>
		internal IDbConnection GetConnection()
		{
			return Connection;
		}

		public bool IsOpen()
		{
			return Connection.State == ConnectionState.Open;
		}

		public bool IsClosed()
		{
			return Connection.State == ConnectionState.Closed;
		}

		/// <summary>
		/// Probes by opening and closing; any exception returns false. An already open connection
		/// makes Open throw, so this returns false in that case too.
		/// </summary>
		public bool CanOpen()
		{
			try
			{
				Open();
				Close();
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Opening twice throws, whereas Close on a closed connection does nothing, so code that
		/// may reopen should check IsOpen first.
		/// </summary>
		public void Open()
		{
			lock (_Sync)
			{
				if (Connection.State != ConnectionState.Open)
				{
					Connection.Open();
				}
				else
					throw new ApplicationException("Versuch, eine Verbindung zu öffnen, obwohl, es ist schon offen!");
			}
		}

		public void Close()
		{
			lock (_Sync)
			{
				if (Connection.State != ConnectionState.Closed)
				{
					Connection.Close();
				}
			}
		}

		/// <summary>
		/// Requires an open connection and no pending transaction, so only one transaction per
		/// instance can be open at a time.
		/// </summary>
		public void BeginTransaction()
		{
			Logger.Log("Database.BeginTransaction()");
			lock (_Sync)
			{
				if (Connection.State != ConnectionState.Open)
					throw new ApplicationException("Versuch BeginTransaction bei geschlossener Connection!");

				if (_transaction != null)
					throw new ApplicationException("Versuch zu BeginTransaction, wobei Transaction ist schon offen!");

				_transaction = Connection.BeginTransaction();
				TransactionBegin?.Invoke(this, EventArgs.Empty);
			}
		}

		public bool TransactionIsOpen()
		{
			return _transaction != null;
		}

		/// <summary>
		/// _transaction is cleared before the event, so handlers already see TransactionIsOpen() as
		/// false and may begin a new one; calling without a transaction throws.
		/// </summary>
		public void Commit()
		{
			Logger.Log("Database.Commit()");
			lock (_Sync)
			{
				if (_transaction != null)
				{
					_transaction.Commit();
					_transaction = null;
					TransactionCommit?.Invoke(this, EventArgs.Empty);
				}
				else
					throw new ApplicationException("Aufruf von Commit, obwohl keine Transaction geöffnet");
			}
			Logger.Log("Database.Commit()-finisch");
		}

		/// <summary>
		/// If the provider's Rollback throws, _transaction stays set and TransactionRollback is not
		/// raised.
		/// </summary>
		public void Rollback()
		{
			Logger.Log("Database.Rollback()");
			lock (_Sync)
			{
				if (_transaction != null)
				{
					_transaction.Rollback();
					_transaction = null;
					TransactionRollback?.Invoke(this, EventArgs.Empty);
				}
				else
					throw new ApplicationException("Aufruf von Rollback, obwohl keine Transaction geöffnet");
			}
		}

		public bool Disposed => _isDisposed;

		/// <summary>
		/// There is no finalizer, so only this call releases the connection, and it must run for
		/// the factory to drop the instance from its registry.
		/// </summary>
		public void Dispose()
		{
			Logger.Log($"Database.Dispose(id={Id}, path={PathToDatabase})");
			Dispose(disposing: true);
		}

		/// <summary>
		/// The steps after the if-block run on every call, even when already disposed, so
		/// DisposeEvent is raised again each time. The pending transaction reference is dropped
		/// without Commit or Rollback.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			Logger.Log($"Database.Dispose({disposing})");
			if (!_isDisposed)
			{
				_transaction = null;
				if (disposing)
				{
					if (_connection != null)
					{
						if (_connection.State == ConnectionState.Open)
						{
							_connection.Close();
						}
						_connection.Dispose();
						_connection = null;
					}
				}
			}
			_isDisposed = true;
			RemoveEvents();
			DisposeEvent?.Invoke(this, EventArgs.Empty);
			Logger.Log($"Database id={Id} disposed...");
		}
	}

	/// <summary>
	/// Static factory holding the current database (DatabaseKonstant), a registry of the databases
	/// it created, and the sequence that releases, updates, compacts and reopens a database file.
	/// </summary>
	public class DatabaseFactory
	{
		[NotNull]
		private static readonly object _Sync = new object();

		public static event EventHandler<StringEventArgs> MeldungAusgeben;


		/// <summary>
		/// Registry of databases made by CreateDatabase, keyed by Id; entries are added under _Sync
		/// and removed when the database raises DisposeEvent. Databases built directly with new, as
		/// in GetVorlagenDatabase, CreateZentralDatabase and GetOldQiDatabase, are not listed.
		/// </summary>
		[NotNull]
		private static System.Collections.Generic.Dictionary<int, Database> Databases { get; } = new System.Collections.Generic.Dictionary<int, Database>();

		/// <summary>
		/// Wird kurz vor dem Disposen aufgerufen,
		/// um Verweise auf diese Datenbank lösen zu können.
		/// </summary>
		public static event EventHandler<EventArgs> DisposeDbAngefordert;
		public static event EventHandler<EventArgs> DatabaseChanged;
		public static event EventHandler<EventArgs> DatabasesClosed;

        /// <summary>
        /// Sets the current database directly, without a registry entry, update or events.
        /// </summary>
        public static void SetDatabaseKonstantFürTest(Database database)
		{
			DatabaseKonstant = database;
		}

		public static Database DatabaseKonstant { get; private set; }

		/// <summary>
		/// Empty string when no current database is set.
		/// </summary>
		[NotNull]
		public static string DbPath => DatabaseKonstant?.PathToDatabase ?? "";

		/// <summary>
		/// Returns a new, registered but unopened connection to the current database's file; throws
		/// if no current database has been set yet.
		/// </summary>
		[NotNull]
		public static Database CreateDatabase()
		{
			Logger.Log("DatabaseFactory.CreateDatabase()");
			if (DatabaseKonstant == null)
				throw new ApplicationException("Datenbank-Pfad ist noch nicht initialisert!");

			return CreateDatabase(DatabaseKonstant.PathToDatabase);
		}


		/// <summary>
		/// Opens EigeneSerienbriefe.mdb in the EigeneBriefvorlagen folder under the application
		/// path, runs its update and returns it open and unregistered; the caller must dispose it.
		/// </summary>
		[NotNull]
		public static Database GetVorlagenDatabase()
		{
			if (Global.ApplicationPath == null)
				throw new NullReferenceException("Global.ApplicationPath");

			string s = System.IO.Path.Combine(System.IO.Path.Combine(Global.ApplicationPath , "EigeneBriefvorlagen"),"EigeneSerienbriefe.mdb");
			if (!System.IO.File.Exists(s))
				throw new ApplicationException($"Die Datei '{s}' ist nicht vorhanden!");

			var database = new Database(s);
			database.Open();
			var du = new DB.Update.DbUpdateManagerVorlagen(database);
			du.Update();
			return database;
		}


		/// <summary>
		/// The file must exist; the returned database is unopened and registered, and its
		/// DisposeEvent removes it from the registry again.
		/// </summary>
		[NotNull]
		public static Database CreateDatabase([NotNull] string pathToDatabase)
		{
			Logger.Log("DatabaseFactory.CreateDatabase(" + pathToDatabase + ")");

			if (string.IsNullOrEmpty(pathToDatabase))
				throw new ApplicationException("Datenbankpfad darf nicht leer sein!");

			if (!System.IO.File.Exists(pathToDatabase))
				throw new ApplicationException("Die Datei '" + pathToDatabase + "' nicht existiert!");

			lock (_Sync)
			{
				var result = new Database(pathToDatabase);
				Databases[result.Id] = result;
				result.DisposeEvent += Db_DisposeEvent;
				return result;
			}
		}

		/// <summary>
		/// True from the start of ChangeDatabase until a new database has been set; if
		/// ChangeDatabase throws, it stays true.
		/// </summary>
		public static bool DisposeDb { get; private set; }

		/// <summary>
		/// Reopens the current file through the full ChangeDatabase sequence, including release,
		/// update and possible compaction.
		/// </summary>
		public static void RebootDatabase()
		{
			if (DatabaseKonstant != null)
				ChangeDatabase(DatabaseKonstant.PathToDatabase);
		}

		/// <summary>
		/// Holders are asked to release their databases before DisposeAll because DisposeAll waits
		/// until the registry is empty. If opening the new file fails, the previous file is opened
		/// again as current and the original exception is rethrown; if that reopen also fails, its
		/// exception propagates instead.
		/// </summary>
		public static void ChangeDatabase([NotNull] string pathToDatabase)
		{
			Logger.Log("DatabaseFactory.ChangeDatabase(" + pathToDatabase + ")");
			Logger.IndentLevel++;

			DisposeDb = true;
			DisposeDbAngefordert?.Invoke(sender: null, e: EventArgs.Empty);

			// Captured before DisposeAll, since the old path is needed for the fallback below.
			var oldPath = (DatabaseKonstant != null) ? DatabaseKonstant.PathToDatabase : string.Empty;
			bool oldWarKonstant = (DatabaseKonstant != null);
			DisposeAll();
			Database newÜberTrier;
			try
			{
				newÜberTrier = CreateDatabaseKonstant(pathToDatabase);
			}
			catch
			{
				if (oldWarKonstant)
				{
					// wenn der vorige Dateiname keinen Fehler im UP verursacht hatte,
					// wird die CreateDatabaseKonstant mit dem vorigen Dateiname aufgerufen.
					DatabaseKonstant = CreateDatabaseKonstant(oldPath);
				}

				throw;
			}

			if (newÜberTrier != null)
			{
				// Runs before the new database becomes current, so any LesemodulGrund is already
				// set on it when DatabaseChanged fires.
				MöglicheMeldungAusgeben(newÜberTrier);

				DatabaseKonstant = newÜberTrier;
				// Recorded only after a successful open; a failed switch leaves it unchanged.
				Global.Konfig.LastUsedDbFile = pathToDatabase;
				DatabaseChanged?.Invoke(newÜberTrier, EventArgs.Empty);

				Logger.Log("DatabaseFactory: Setze disposeDb auf false...");
				DisposeDb = false;
			}

			Logger.IndentLevel--;
			Logger.Log("DatabaseFactory.ChangeDatabase()-finisch");
		}

		/// <summary>
		/// Acts only when Settings.IsQuickimmo is true and something listens to MeldungAusgeben; a
		/// non-empty message becomes the database's LesemodulGrund, which makes Execute refuse
		/// writes with that text.
		/// </summary>
		private static void MöglicheMeldungAusgeben([NotNull] Database db)
		{
			if (Settings.IsQuickimmo && (MeldungAusgeben != null))
			{
				var x = Helpers.WohnungsanzahlHelper.GetMeldung(db);
				if (!string.IsNullOrEmpty(x))
				{
					db.LesemodulGrund = x;
					MeldungAusgeben(sender: null, new StringEventArgs(x));
				}
			}
		}

		/// <summary>
		/// Releases pooled OLE DB resources, then collects twice and waits for finalizers so
		/// connection objects no longer referenced are finalized before the file is compacted or
		/// replaced.
		/// </summary>
		public static void ClearAllPools()
		{
			Logger.Log("DatabaseFactory.ClearAllPools()");

			System.Data.OleDb.OleDbConnection.ReleaseObjectPool();

			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}

		/// <summary>
		/// Disposes the current database, waits for all registered ones, clears the pools and
		/// writes out the log.
		/// </summary>
		public static void DisposeAll()
		{
			DisposeAlleDbs();
			ClearAllPools();

			Logger.WriteLogs();
		}

		/// <summary>
		/// Disposing DatabaseKonstant removes it from the registry through its DisposeEvent; the
		/// loop then polls every 500 ms, without a timeout, until all other registered databases
		/// have been disposed by their holders.
		/// </summary>
		private static void DisposeAlleDbs()
		{
			Logger.Log("DatabaseFactory.DisposeAlleDbs()");
			Logger.IndentLevel++;
			try
			{
				// DatabaseKonstant is disposed but not cleared, so until ChangeDatabase assigns a
				// new one it refers to a disposed instance.
				DatabaseKonstant?.Dispose();

				while (Databases.Count > 0)
				{
					System.Threading.Thread.Sleep(500);
					Logger.Log($"Databases.Count={Databases.Count}");
				}
			}
			catch (Exception ex)
			{
				Logger.Log(ex.ToString());
				throw;
			}
			finally
			{
				Logger.IndentLevel--;
			}
		}

		/// <summary>
		/// Returns an open, registered database or throws, never null. When DoDbUpdate reports
		/// true, all databases are released, the file is compacted and a fresh connection is
		/// opened, so the returned instance may not be the first one created here.
		/// </summary>
		private static Database CreateDatabaseKonstant([NotNull] string pathToDatabase)
		{
			Logger.Log("DatabaseFactory.CreateDatabaseKonstant(" + pathToDatabase + ")");
			Logger.IndentLevel++;
			Database db = CreateDatabase(pathToDatabase);

			try
			{
				// Inside the try, so a file that fails to open is disposed and unregistered again.
				db.Open();
				if (DoDbUpdate(db))
				{
					db.Dispose();
					DisposeAll();
					KomprimiereDatabase(pathToDatabase);
					db = CreateDatabase(pathToDatabase);
					db.Open();
				}
			}
			catch
			{
				db.Dispose();
				throw;
			}
			finally
			{
				Logger.IndentLevel--;
			}

			return db;
		}

		/// <summary>
		/// Compacts into a sibling file with "_tmp" appended, e.g. C:\data\a.mdb to
		/// C:\data\a.mdb_tmp, then deletes the original, copies the compacted file to its name and
		/// deletes the temporary file. Returns quietly when the file does not exist. The file must
		/// not be in use, which is why CreateDatabaseKonstant releases all databases first.
		/// </summary>
		public static void KomprimiereDatabase([NotNull] string pathToDatabase)
		{
			Logger.Log("DatabaseFactory.KomprimiereDatabase(" + pathToDatabase + ")");
			Logger.IndentLevel++;
			if (!System.IO.File.Exists(pathToDatabase))
				return;

			var pdb = pathToDatabase + "_tmp";
			var quelleVerbindung = Database.GetConnectionString(pathToDatabase);
			var zielVerbindung = Database.GetConnectionString(pdb);

			// Uses the JRO JetEngine.CompactDatabase with source and target connection strings
			// built the same way as every other connection here.
			var jet = new JRO.JetEngine();
			jet.CompactDatabase(quelleVerbindung, zielVerbindung);

			// Replaces the original only when both files exist; if no compacted file was produced
			// the original is left untouched.
			if (System.IO.File.Exists(pathToDatabase) && System.IO.File.Exists(pdb))
			{
				System.IO.File.Delete(pathToDatabase);
				System.IO.File.Copy(pdb, pathToDatabase);
				System.IO.File.Delete(pdb);
			}

			Logger.IndentLevel--;
		}

		/// <summary>
		/// Removes the sender from the registry by Id; DatabasesClosed fires when exactly one entry
		/// remains after the removal. Count is read outside the lock.
		/// </summary>
		private static void Db_DisposeEvent(object sender, EventArgs e)
		{
			Logger.Log("DatabaseFactory.Database_DisposeEvent");
			var db = sender as Database;
			if (db != null)
			{
				lock (_Sync)
				{
					Databases.Remove(db.Id);
				}
				Logger.Log($"id={db.Id}, db.count=={Databases.Count}");
				if (Databases.Count == 1)
					DatabasesClosed?.Invoke(sender: null, e: EventArgs.Empty);
			}
		}

		/// <summary>
		/// The Boolean from the update manager decides in CreateDatabaseKonstant whether the file
		/// is compacted and reopened; requires Global.AppSettings, whose AppName is passed on.
		/// </summary>
		private static bool DoDbUpdate([NotNull] Database database)
		{
			Logger.Log("DatabaseFactory.DoDbUpdate()");
			Logger.IndentLevel++;

			if (Global.AppSettings == null)
				throw new NullReferenceException("Global.AppSettings");

			var dbUpdatemanager = new DB.Update.DbUpdateManager(database);
			var result = dbUpdatemanager.Update(Global.AppSettings.AppName);

			Logger.IndentLevel--;
			Logger.Log("DatabaseFactory.DoDbUpdate()-finisch");
			return result;
		}

		private static void DoZentralDbUpdate(Database database)
		{
			if (Global.AppSettings == null)
				throw new NullReferenceException("Global.AppSettings");

			var dbUpdatemanager = new DB.Update.ZentralDbUpdateManager(database);
			dbUpdatemanager.Update();
		}

		/// <summary>
		/// Reads the "ZentralDb" entry of the application configuration; its provider name becomes
		/// the Provider part and its connection string value is used as the Data Source passed to
		/// GetConnectionString. The result is open, updated and unregistered, and the caller must
		/// dispose it.
		/// </summary>
		[NotNull]
		public static Database CreateZentralDatabase()
		{
			const string s = "ZentralDb";

			if (ConfigurationManager.ConnectionStrings == null)
				throw new NullReferenceException("ConfigurationManager.ConnectionStrings");

			var c = ConfigurationManager.ConnectionStrings[s];
			if (c == null)
				throw new ApplicationException("ConnectionString ist nicht konfiguriert!");

			if (string.IsNullOrEmpty(c.ConnectionString))
				throw new ApplicationException("ConnectionString mit dem Namen='" + s + "' ist nicht konfiguriert!");

			Database result = new Database(c.ProviderName, c.ConnectionString);
			result.Open();
			try
			{
				DoZentralDbUpdate(result);
			}
			catch
			{
				result.Dispose();
				throw;
			}
			finally
			{
				Logger.IndentLevel--;
			}

			return result;
		}

		/// <summary>
		/// Returns null if the constructor throws, or the unopened instance if Open throws; both
		/// failures are only logged. The result is not registered.
		/// </summary>
		public static Database GetOldQiDatabase([NotNull] string pathToDatabase, bool openDatabase)
		{
			Database database = null;
			try
			{
				database = new Database(pathToDatabase);
				if (openDatabase)
					database.Open();
			}
			catch (Exception ex)
			{
				Logger.Log(ex.ToString());
			}

			return database;
		}
	}
}
