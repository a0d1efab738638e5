// Stand-in for the Jet (Access) engine behind System.Data.OleDb: how Jet values are kept in the
// SQLite file and turned back into the .NET types that the Jet provider returns.
// Dates are kept as OLE Automation numbers (days since 1899-12-30) as Jet keeps them, so date
// arithmetic (Bis + 1) and comparisons work on numbers; Yes/No is kept as -1/0.
using System.Globalization;

namespace System.Data.OleDb
{
	internal enum JetTyp { Unbekannt, Long, Short, Byte, Single, Double, Currency, Decimal, Datum, JaNein, Text, Memo, Binär, Guid }

	internal static class JetWerte
	{
		private static readonly CultureInfo Deutsch = new CultureInfo("de-DE");

		/// <summary>Jet type of a column from its declared type in the SQLite schema.</summary>
		public static JetTyp TypVon(string deklariert)
		{
			if (string.IsNullOrEmpty(deklariert))
				return JetTyp.Unbekannt;
			var t = deklariert.ToUpperInvariant();
			var klammer = t.IndexOf('(');
			var mitGröße = klammer > 0;
			if (mitGröße)
				t = t.Substring(0, klammer);
			t = t.Trim();
			switch (t)
			{
				case "MEMO": case "LONGTEXT": case "LONGCHAR": case "NOTE": case "NTEXT": return JetTyp.Memo;
				case "TEXT": return mitGröße ? JetTyp.Text : JetTyp.Memo;
				case "VARCHAR": case "NVARCHAR": case "CHAR": case "NCHAR": case "CHARACTER": case "STRING": case "ALPHANUMERIC": return JetTyp.Text;
				case "COUNTER": case "AUTOINCREMENT": case "IDENTITY": case "LONG": case "INT": case "INTEGER": case "INTEGER4": case "BIGINT": return JetTyp.Long;
				case "SHORT": case "SMALLINT": case "INTEGER2": return JetTyp.Short;
				case "BYTE": case "TINYINT": case "INTEGER1": return JetTyp.Byte;
				case "SINGLE": case "REAL": case "FLOAT4": case "IEEESINGLE": return JetTyp.Single;
				case "DOUBLE": case "FLOAT": case "FLOAT8": case "NUMBER": case "IEEEDOUBLE": return JetTyp.Double;
				case "CURRENCY": case "MONEY": return JetTyp.Currency;
				case "DECIMAL": case "NUMERIC": case "DEC": return JetTyp.Decimal;
				case "DATETIME": case "DATE": case "TIME": case "TIMESTAMP": case "SMALLDATE": return JetTyp.Datum;
				case "YESNO": case "BIT": case "LOGICAL": case "LOGICAL1": case "BOOLEAN": case "BOOL": return JetTyp.JaNein;
				case "GUID": case "UNIQUEIDENTIFIER": return JetTyp.Guid;
				case "BINARY": case "VARBINARY": case "LONGBINARY": case "OLEOBJECT": case "GENERAL": case "IMAGE": case "BLOB": return JetTyp.Binär;
			}
			// Types written by CREATE TABLE ... AS SELECT
			if (t.Contains("INT")) return JetTyp.Long;
			if (t.Contains("CHAR") || t.Contains("TEXT") || t.Contains("CLOB")) return JetTyp.Memo;
			if (t.Contains("REAL") || t.Contains("FLOA") || t.Contains("DOUB") || t == "NUM") return JetTyp.Double;
			return JetTyp.Unbekannt;
		}

		public static Type ClrTyp(JetTyp typ)
		{
			switch (typ)
			{
				case JetTyp.Long: return typeof(int);
				case JetTyp.Short: return typeof(short);
				case JetTyp.Byte: return typeof(byte);
				case JetTyp.Single: return typeof(float);
				case JetTyp.Double: return typeof(double);
				case JetTyp.Currency: case JetTyp.Decimal: return typeof(decimal);
				case JetTyp.Datum: return typeof(DateTime);
				case JetTyp.JaNein: return typeof(bool);
				case JetTyp.Text: case JetTyp.Memo: return typeof(string);
				case JetTyp.Binär: return typeof(byte[]);
				case JetTyp.Guid: return typeof(Guid);
				default: return typeof(object);
			}
		}

		/// <summary>A .NET value as it is stored in the SQLite file.</summary>
		public static object ZumSpeichern(object wert)
		{
			switch (wert)
			{
				case null: return DBNull.Value;
				case DBNull _: return DBNull.Value;
				case DateTime d: return d.ToOADate();
				case bool b: return b ? -1L : 0L;
				case decimal m: return (double)m;
				case float f: return (double)f;
				case Enum e: return Convert.ToInt64(e, CultureInfo.InvariantCulture);
				case Guid g: return g.ToString("B");
				case char c: return c.ToString();
				case TimeSpan ts: return ts.TotalDays;
				default: return wert;
			}
		}

		/// <summary>A stored value (Int64, Double, String, byte[]) as the Jet provider returns it.</summary>
		public static object AusSpeicher(object roh, JetTyp typ)
		{
			if (roh == null || roh is DBNull)
				return DBNull.Value;
			switch (typ)
			{
				case JetTyp.Long: return Convert.ToInt32(Zahl(roh));
				case JetTyp.Short: return Convert.ToInt16(Zahl(roh));
				case JetTyp.Byte: return Convert.ToByte(Zahl(roh));
				case JetTyp.Single: return (float)Zahl(roh);
				case JetTyp.Double: return Zahl(roh);
				case JetTyp.Currency: case JetTyp.Decimal: return Math.Round((decimal)Zahl(roh), 4);
				case JetTyp.Datum: return roh is string s ? DateTime.FromOADate(DatumAusText(s)) : DateTime.FromOADate(Zahl(roh));
				case JetTyp.JaNein: return roh is string sb ? (sb == "-1" || sb == "1" || sb.Equals("true", StringComparison.OrdinalIgnoreCase)) : Zahl(roh) != 0;
				case JetTyp.Text: case JetTyp.Memo: return roh is double dt ? dt.ToString(CultureInfo.CurrentCulture) : Convert.ToString(roh, CultureInfo.InvariantCulture);
				case JetTyp.Guid: return roh is byte[] gb ? new Guid(gb) : new Guid(roh.ToString());
				case JetTyp.Binär: return roh;
				default:
					// Expressions without a declared type: Jet has no 64-bit integers.
					if (roh is long l && l >= int.MinValue && l <= int.MaxValue)
						return (int)l;
					return roh;
			}
		}

		/// <summary>Number from a stored value; text is read as Jet reads it (German, then invariant).</summary>
		public static double Zahl(object roh)
		{
			switch (roh)
			{
				case double d: return d;
				case long l: return l;
				case int i: return i;
				case string s:
					if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var inv)) return inv;
					if (double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out var cur)) return cur;
					if (DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out var dat)) return dat.ToOADate();
					throw new InvalidCastException($"'{s}' ist keine Zahl.");
				default: return Convert.ToDouble(roh, CultureInfo.InvariantCulture);
			}
		}

		/// <summary>Date from text as Jet converts it: ISO first, then the system's date format.</summary>
		public static double DatumAusText(string s)
		{
			string[] iso = { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm:ss.FFFFFFF" };
			if (DateTime.TryParseExact(s.Trim(), iso, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
				|| DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out d)
				|| DateTime.TryParse(s, Deutsch, DateTimeStyles.None, out d))
				return d.ToOADate();
			if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var zahl))
				return zahl;
			throw new InvalidCastException($"'{s}' ist kein Datum.");
		}

		/// <summary>
		/// A Jet date literal (text between the #): month/day/year as in US notation unless the first
		/// part cannot be a month, year-month-day when the first part has four digits.
		/// </summary>
		public static double DatumsLiteral(string inhalt)
		{
			var teile = inhalt.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			var datum = teile[0].Split('/', '-', '.');
			int y, m, d;
			if (datum[0].Length == 4)
			{
				y = int.Parse(datum[0]); m = int.Parse(datum[1]); d = int.Parse(datum[2]);
			}
			else
			{
				var a = int.Parse(datum[0]); var b = int.Parse(datum[1]);
				y = int.Parse(datum[2]);
				if (y < 100) y += y < 30 ? 2000 : 1900;
				if (a <= 12 && b <= DateTime.DaysInMonth(y, a)) { m = a; d = b; }
				else { m = b; d = a; }
			}
			var ergebnis = new DateTime(y, m, d);
			if (teile.Length > 1)
				ergebnis = ergebnis.Add(DateTime.Parse(teile[1], CultureInfo.InvariantCulture).TimeOfDay);
			return ergebnis.ToOADate();
		}

		public static string SqlZahl(double d) => d.ToString("R", CultureInfo.InvariantCulture);
	}
}
