// Stand-in for System.Data.OleDb.OleDbDataReader (Jet provider): reads SQLite rows and gives each
// value the .NET type that Jet gives its column type (Long -> Int32, Yes/No -> Boolean, Date ->
// DateTime, Currency -> Decimal, ...); values of expressions keep their own type.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public sealed class OleDbDataReader : DbDataReader
	{
		private SqliteDataReader _sqlite;
		private readonly OleDbConnection _verbindung;
		private readonly CommandBehavior _behavior;
		private readonly JetTyp[] _typen;

		internal OleDbDataReader(SqliteDataReader sqlite, OleDbConnection verbindung, CommandBehavior behavior)
		{
			_sqlite = sqlite;
			_verbindung = verbindung;
			_behavior = behavior;
			_typen = new JetTyp[sqlite.FieldCount];
			for (var i = 0; i < _typen.Length; i++)
				_typen[i] = JetWerte.TypVon(sqlite.GetDataTypeName(i));
			verbindung.Angemeldet(this);
		}

		private SqliteDataReader Sqlite => _sqlite ?? throw new InvalidOperationException("Der Datenleser ist geschlossen.");

		public override int Depth => 0;
		public override int FieldCount => Sqlite.FieldCount;
		public override bool HasRows => Sqlite.HasRows;
		public override bool IsClosed => _sqlite == null;
		public override int RecordsAffected => _sqlite?.RecordsAffected ?? -1;

		public override object this[int ordinal] => GetValue(ordinal);
		public override object this[string name] => GetValue(GetOrdinal(name));

		public override bool Read() => Sqlite.Read();

		public override bool NextResult() => false;

		public override void Close()
		{
			if (_sqlite == null)
				return;
			_sqlite.Close();
			_sqlite = null;
			_verbindung.Abgemeldet(this);
			if ((_behavior & CommandBehavior.CloseConnection) != 0)
				_verbindung.Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Close();
			base.Dispose(disposing);
		}

		public override string GetName(int ordinal) => Sqlite.GetName(ordinal);

		public override int GetOrdinal(string name)
		{
			for (var i = 0; i < FieldCount; i++)
				if (string.Equals(GetName(i), name, StringComparison.OrdinalIgnoreCase))
					return i;
			throw new IndexOutOfRangeException(name);
		}

		public override string GetDataTypeName(int ordinal) => Sqlite.GetDataTypeName(ordinal);

		public override Type GetFieldType(int ordinal) => JetWerte.ClrTyp(_typen[ordinal]);

		public override bool IsDBNull(int ordinal) => Sqlite.IsDBNull(ordinal);

		public override object GetValue(int ordinal) => JetWerte.AusSpeicher(Roh(ordinal), _typen[ordinal]);

		/// <summary>The stored value without SQLite's own conversions by declared type.</summary>
		private object Roh(int i)
		{
			var s = Sqlite;
			if (s.IsDBNull(i))
				return DBNull.Value;
			switch (_typen[i])
			{
				case JetTyp.Text:
				case JetTyp.Memo:
				case JetTyp.Guid:
					return s.GetString(i);
				case JetTyp.Binär:
				case JetTyp.Unbekannt:
					return s.GetValue(i);
				default:
					try
					{
						return s.GetDouble(i);
					}
					catch (InvalidCastException)
					{
						return s.GetString(i);
					}
			}
		}

		public override int GetValues(object[] values)
		{
			var n = Math.Min(values.Length, FieldCount);
			for (var i = 0; i < n; i++)
				values[i] = GetValue(i);
			return n;
		}

		/// <summary>
		/// These getters go through Convert, so GetInt32 on a Double column gives a rounded number
		/// and GetBoolean accepts numbers; the typed getters of OleDbDataReader do no conversion
		/// and throw InvalidCastException when the column holds another type.
		/// </summary>
		public override bool GetBoolean(int ordinal) => Convert.ToBoolean(GetValue(ordinal));
		public override byte GetByte(int ordinal) => Convert.ToByte(GetValue(ordinal));
		public override char GetChar(int ordinal) => Convert.ToChar(GetValue(ordinal));
		public override DateTime GetDateTime(int ordinal) => (DateTime)GetValue(ordinal);
		public override decimal GetDecimal(int ordinal) => Convert.ToDecimal(GetValue(ordinal));
		public override double GetDouble(int ordinal) => Convert.ToDouble(GetValue(ordinal));
		public override float GetFloat(int ordinal) => Convert.ToSingle(GetValue(ordinal));
		public override Guid GetGuid(int ordinal) => (Guid)GetValue(ordinal);
		public override short GetInt16(int ordinal) => Convert.ToInt16(GetValue(ordinal));
		public override int GetInt32(int ordinal) => Convert.ToInt32(GetValue(ordinal));
		public override long GetInt64(int ordinal) => Convert.ToInt64(GetValue(ordinal));
		public override string GetString(int ordinal) => (string)GetValue(ordinal);

		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
		{
			var daten = (byte[])GetValue(ordinal);
			if (buffer == null)
				return daten.Length;
			var n = (int)Math.Max(0, Math.Min(length, daten.Length - dataOffset));
			Array.Copy(daten, dataOffset, buffer, bufferOffset, n);
			return n;
		}

		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
		{
			var text = GetString(ordinal);
			if (buffer == null)
				return text.Length;
			var n = (int)Math.Max(0, Math.Min(length, text.Length - dataOffset));
			text.CopyTo((int)dataOffset, buffer, bufferOffset, n);
			return n;
		}

		public override IEnumerator GetEnumerator() => new DbEnumerator(this);

		/// <summary>Column schema as the Jet provider reports it (ColumnSize of a Text(n) column is n).</summary>
		public override DataTable GetSchemaTable()
		{
			var schema = new DataTable("SchemaTable");
			schema.Columns.Add("ColumnName", typeof(string));
			schema.Columns.Add("ColumnOrdinal", typeof(int));
			schema.Columns.Add("ColumnSize", typeof(int));
			schema.Columns.Add("NumericPrecision", typeof(short));
			schema.Columns.Add("NumericScale", typeof(short));
			schema.Columns.Add("DataType", typeof(Type));
			// ProviderType holds the number of the JetTyp value, not an OleDbType value as in
			// OleDbDataReader.
			schema.Columns.Add("ProviderType", typeof(int));
			schema.Columns.Add("IsLong", typeof(bool));
			schema.Columns.Add("AllowDBNull", typeof(bool));
			schema.Columns.Add("IsReadOnly", typeof(bool));
			schema.Columns.Add("IsRowVersion", typeof(bool));
			schema.Columns.Add("IsUnique", typeof(bool));
			schema.Columns.Add("IsKey", typeof(bool));
			schema.Columns.Add("IsAutoIncrement", typeof(bool));
			schema.Columns.Add("BaseSchemaName", typeof(string));
			schema.Columns.Add("BaseCatalogName", typeof(string));
			schema.Columns.Add("BaseTableName", typeof(string));
			schema.Columns.Add("BaseColumnName", typeof(string));
			for (var i = 0; i < FieldCount; i++)
			{
				var typ = _typen[i];
				// AllowDBNull is always true, the read-only, row-version, unique, key and
				// auto-increment flags are always false, and the base table is empty;
				// OleDbDataReader reports these from the provider, key columns with
				// CommandBehavior.KeyInfo.
				schema.Rows.Add(GetName(i), i, Größe(GetDataTypeName(i), typ), DBNull.Value, DBNull.Value, GetFieldType(i), (int)typ,
					typ == JetTyp.Memo || typ == JetTyp.Binär, true, false, false, false, false, false, DBNull.Value, DBNull.Value, DBNull.Value, GetName(i));
			}
			return schema;
		}

		private static int Größe(string deklariert, JetTyp typ)
		{
			var auf = deklariert?.IndexOf('(') ?? -1;
			if (typ == JetTyp.Text && auf > 0 && int.TryParse(deklariert.Substring(auf + 1).TrimEnd(')', ' ').Split(',')[0], out var n))
				return n;
			var größen = new Dictionary<JetTyp, int>
			{
				{ JetTyp.Long, 4 }, { JetTyp.Short, 2 }, { JetTyp.Byte, 1 }, { JetTyp.Single, 4 }, { JetTyp.Double, 8 }, { JetTyp.Currency, 8 },
				{ JetTyp.Decimal, 16 }, { JetTyp.Datum, 8 }, { JetTyp.JaNein, 2 }, { JetTyp.Text, 255 }, { JetTyp.Guid, 16 },
			};
			return größen.TryGetValue(typ, out var g) ? g : 536870910;
		}
	}
}
