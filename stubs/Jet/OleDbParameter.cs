// Stand-in for System.Data.OleDb.OleDbParameter, OleDbParameterCollection and OleDbType (Jet
// provider): parameters are bound by position, as Jet binds ? and @name markers.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace System.Data.OleDb
{
	public enum OleDbType
	{
		Empty = 0, SmallInt = 2, Integer = 3, Single = 4, Double = 5, Currency = 6, Date = 7, BSTR = 8, IDispatch = 9, Error = 10,
		Boolean = 11, Variant = 12, IUnknown = 13, Decimal = 14, TinyInt = 16, UnsignedTinyInt = 17, UnsignedSmallInt = 18,
		UnsignedInt = 19, BigInt = 20, UnsignedBigInt = 21, Filetime = 64, Guid = 72, Binary = 128, Char = 129, WChar = 130,
		Numeric = 131, DBDate = 133, DBTime = 134, DBTimeStamp = 135, PropVariant = 138, VarNumeric = 139, VarChar = 200,
		LongVarChar = 201, VarWChar = 202, LongVarWChar = 203, VarBinary = 204, LongVarBinary = 205,
	}

	public sealed class OleDbParameter : DbParameter
	{
		private static readonly Dictionary<DbType, OleDbType> Typen = new Dictionary<DbType, OleDbType>
		{
			{ DbType.AnsiString, OleDbType.VarChar }, { DbType.AnsiStringFixedLength, OleDbType.Char }, { DbType.String, OleDbType.VarWChar },
			{ DbType.StringFixedLength, OleDbType.WChar }, { DbType.Binary, OleDbType.VarBinary }, { DbType.Boolean, OleDbType.Boolean },
			{ DbType.Byte, OleDbType.UnsignedTinyInt }, { DbType.SByte, OleDbType.TinyInt }, { DbType.Int16, OleDbType.SmallInt },
			{ DbType.Int32, OleDbType.Integer }, { DbType.Int64, OleDbType.BigInt }, { DbType.UInt16, OleDbType.UnsignedSmallInt },
			{ DbType.UInt32, OleDbType.UnsignedInt }, { DbType.UInt64, OleDbType.UnsignedBigInt }, { DbType.Single, OleDbType.Single },
			{ DbType.Double, OleDbType.Double }, { DbType.Decimal, OleDbType.Decimal }, { DbType.Currency, OleDbType.Currency },
			{ DbType.Date, OleDbType.DBDate }, { DbType.DateTime, OleDbType.DBTimeStamp }, { DbType.Time, OleDbType.DBTime },
			{ DbType.Guid, OleDbType.Guid }, { DbType.Object, OleDbType.Variant },
		};

		private OleDbType _oleDbType = OleDbType.VarWChar;
		private string _name = "";
		private string _sourceColumn = "";

		public OleDbParameter()
		{
		}

		public OleDbParameter(string name, object value)
		{
			ParameterName = name;
			Value = value;
		}

		public OleDbParameter(string name, OleDbType dataType)
		{
			ParameterName = name;
			OleDbType = dataType;
		}

		public OleDbType OleDbType
		{
			get => _oleDbType;
			set => _oleDbType = value;
		}

		public override DbType DbType
		{
			get => Typen.FirstOrDefault(x => x.Value == _oleDbType).Key;
			set => _oleDbType = Typen.TryGetValue(value, out var t) ? t : OleDbType.Variant;
		}

		public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
		public override bool IsNullable { get; set; }

		public override string ParameterName
		{
			get => _name;
			set => _name = value ?? "";
		}

		public override int Size { get; set; }

		public override string SourceColumn
		{
			get => _sourceColumn;
			set => _sourceColumn = value ?? "";
		}

		public override bool SourceColumnNullMapping { get; set; }
		public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
		/// <summary>
		/// Setting Value never changes OleDbType, which stays VarWChar unless set, and ResetDbType
		/// goes back to VarWChar whatever Value holds; the provider's class infers the type from
		/// Value while none has been set explicitly.
		/// </summary>
		public override object Value { get; set; }

		public override void ResetDbType() => _oleDbType = OleDbType.VarWChar;

		public override string ToString() => ParameterName;
	}

	public sealed class OleDbParameterCollection : DbParameterCollection
	{
		private readonly List<OleDbParameter> _liste = new List<OleDbParameter>();

		public new OleDbParameter this[int index]
		{
			get => _liste[index];
			set => _liste[index] = value;
		}

		public new OleDbParameter this[string name]
		{
			get => (OleDbParameter)GetParameter(name);
			set => SetParameter(name, value);
		}

		public override int Count => _liste.Count;
		public override object SyncRoot => ((ICollection)_liste).SyncRoot;
		public override bool IsFixedSize => false;
		public override bool IsReadOnly => false;
		public override bool IsSynchronized => false;

		public OleDbParameter Add(OleDbParameter value)
		{
			// The same parameter can sit in several collections here; the provider throws
			// ArgumentException for a parameter that another collection already holds.
			_liste.Add(value ?? throw new ArgumentNullException(nameof(value)));
			return value;
		}

		public override int Add(object value)
		{
			Add((OleDbParameter)value);
			return _liste.Count - 1;
		}

		public OleDbParameter AddWithValue(string parameterName, object value) => Add(new OleDbParameter(parameterName, value));

		public override void AddRange(Array values)
		{
			foreach (var x in values)
				Add(x);
		}

		public override void Clear() => _liste.Clear();
		public override bool Contains(object value) => _liste.Contains(value as OleDbParameter);
		public override bool Contains(string value) => IndexOf(value) >= 0;
		public override void CopyTo(Array array, int index) => ((ICollection)_liste).CopyTo(array, index);
		public override IEnumerator GetEnumerator() => _liste.GetEnumerator();
		public override int IndexOf(object value) => _liste.IndexOf(value as OleDbParameter);
		public override int IndexOf(string parameterName) => _liste.FindIndex(x => string.Equals(x.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));
		public override void Insert(int index, object value) => _liste.Insert(index, (OleDbParameter)value);
		/// <summary>
		/// A parameter that isn't in the list is passed over without error here; the provider
		/// throws ArgumentException for it.
		/// </summary>
		public override void Remove(object value) => _liste.Remove((OleDbParameter)value);
		public override void RemoveAt(int index) => _liste.RemoveAt(index);
		/// <summary>
		/// An unknown name makes IndexOf give -1, so this throws ArgumentOutOfRangeException, where
		/// the provider throws IndexOutOfRangeException.
		/// </summary>
		public override void RemoveAt(string parameterName) => _liste.RemoveAt(IndexOf(parameterName));
		protected override DbParameter GetParameter(int index) => _liste[index];

		protected override DbParameter GetParameter(string parameterName)
		{
			var i = IndexOf(parameterName);
			if (i < 0)
				throw new IndexOutOfRangeException($"Der Parameter '{parameterName}' ist nicht enthalten.");
			return _liste[i];
		}

		protected override void SetParameter(int index, DbParameter value) => _liste[index] = (OleDbParameter)value;

		protected override void SetParameter(string parameterName, DbParameter value)
		{
			var i = IndexOf(parameterName);
			if (i < 0)
				throw new IndexOutOfRangeException($"Der Parameter '{parameterName}' ist nicht enthalten.");
			_liste[i] = (OleDbParameter)value;
		}
	}
}
