// Stand-in for the Jet (Access) expression service behind System.Data.OleDb: the Jet functions
// that SQL text may call (Nz, IsNull, Date, Now, CDate, DateAdd, DateDiff, DateSerial, Year,
// Month, Day, CLng, CDbl, CStr, Int, Fix, Left, Right, Mid, InStr) and the & operator, as SQLite
// functions. Dates are OLE Automation numbers (see JetWerte).
using System.Globalization;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	internal abstract class JetFunktion : SqliteFunction
	{
		private static bool _registriert;

		public static void Registriere()
		{
			if (_registriert)
				return;
			_registriert = true;
			foreach (var typ in new[]
			{
				typeof(JetNz), typeof(JetIsNull), typeof(JetDate), typeof(JetNow), typeof(JetCDate), typeof(JetDateAdd), typeof(JetDateDiff),
				typeof(JetDateSerial), typeof(JetYear), typeof(JetMonth), typeof(JetDay), typeof(JetCLng), typeof(JetCDbl), typeof(JetCStr),
				typeof(JetInt), typeof(JetFix), typeof(JetLeft), typeof(JetRight), typeof(JetMid), typeof(JetInStr), typeof(JetConcat),
			})
				RegisterFunction(typ);
		}

		public sealed override object Invoke(object[] args)
		{
			try
			{
				return Rechne(args);
			}
			catch (Exception)
			{
				// Jet answers a value it cannot convert with Null in the expression.
				return null;
			}
		}

		protected abstract object Rechne(object[] a);

		protected static bool Leer(object x) => x == null || x is DBNull;
		protected static double Zahl(object x) => JetWerte.Zahl(x);
		protected static DateTime Datum(object x) => DateTime.FromOADate(x is string s ? JetWerte.DatumAusText(s) : Zahl(x));
		protected static string Text(object x) => x is double d ? d.ToString(CultureInfo.CurrentCulture) : Convert.ToString(x, CultureInfo.InvariantCulture);
		protected static int Ganz(object x) => (int)Math.Round(Zahl(x), MidpointRounding.ToEven);

		protected static DateTime Addiere(string intervall, double n, DateTime d)
		{
			var k = (int)Math.Round(n, MidpointRounding.ToEven);
			switch (intervall.ToLowerInvariant())
			{
				case "yyyy": return d.AddYears(k);
				case "q": return d.AddMonths(3 * k);
				case "m": return d.AddMonths(k);
				case "ww": return d.AddDays(7 * k);
				case "h": return d.AddHours(k);
				case "n": return d.AddMinutes(k);
				case "s": return d.AddSeconds(k);
				default: return d.AddDays(k); // d, y, w
			}
		}
	}

	[SqliteFunction(Name = "JET_NZ", Arguments = -1, FuncType = FunctionType.Scalar)]
	internal sealed class JetNz : JetFunktion
	{
		protected override object Rechne(object[] a) => !Leer(a[0]) ? a[0] : a.Length > 1 ? a[1] : "";
	}

	[SqliteFunction(Name = "JET_ISNULL", Arguments = 1, FuncType = FunctionType.Scalar)]
	internal sealed class JetIsNull : JetFunktion
	{
		protected override object Rechne(object[] a) => Leer(a[0]) ? -1L : 0L;
	}

	[SqliteFunction(Name = "JET_DATE", Arguments = 0, FuncType = FunctionType.Scalar)]
	internal sealed class JetDate : JetFunktion
	{
		protected override object Rechne(object[] a) => DateTime.Today.ToOADate();
	}

	[SqliteFunction(Name = "JET_NOW", Arguments = 0, FuncType = FunctionType.Scalar)]
	internal sealed class JetNow : JetFunktion
	{
		protected override object Rechne(object[] a) => DateTime.Now.ToOADate();
	}

	[SqliteFunction(Name = "JET_CDATE", Arguments = 1, FuncType = FunctionType.Scalar)]
	internal sealed class JetCDate : JetFunktion
	{
		protected override object Rechne(object[] a) => Leer(a[0]) ? null : (object)Datum(a[0]).ToOADate();
	}

	[SqliteFunction(Name = "JET_DATEADD", Arguments = 3, FuncType = FunctionType.Scalar)]
	internal sealed class JetDateAdd : JetFunktion
	{
		protected override object Rechne(object[] a) => Leer(a[2]) ? null : (object)Addiere(Text(a[0]), Zahl(a[1]), Datum(a[2])).ToOADate();
	}

	[SqliteFunction(Name = "JET_DATEDIFF", Arguments = -1, FuncType = FunctionType.Scalar)]
	internal sealed class JetDateDiff : JetFunktion
	{
		protected override object Rechne(object[] a)
		{
			if (Leer(a[1]) || Leer(a[2])) return null;
			DateTime von = Datum(a[1]), bis = Datum(a[2]);
			// Jet's DateDiff counts interval boundaries crossed, so 10:59 to 11:01 is one hour
			// there. The h, n and s cases here count whole elapsed units instead and give 0 for
			// that pair. The ww case is likewise days divided by 7 rather than a count of week
			// starts, and a fourth first-day-of-week argument is ignored.
			switch (Text(a[0]).ToLowerInvariant())
			{
				case "yyyy": return (long)(bis.Year - von.Year);
				case "q": return (long)((bis.Year - von.Year) * 4 + (bis.Month - 1) / 3 - (von.Month - 1) / 3);
				case "m": return (long)((bis.Year - von.Year) * 12 + bis.Month - von.Month);
				case "ww": case "w": return (long)Math.Floor((bis.Date - von.Date).TotalDays / 7);
				case "h": return (long)Math.Floor((bis - von).TotalHours);
				case "n": return (long)Math.Floor((bis - von).TotalMinutes);
				case "s": return (long)Math.Floor((bis - von).TotalSeconds);
				default: return (long)(bis.Date - von.Date).TotalDays;
			}
		}
	}

	[SqliteFunction(Name = "JET_DATESERIAL", Arguments = 3, FuncType = FunctionType.Scalar)]
	internal sealed class JetDateSerial : JetFunktion
	{
		/// <summary>
		/// A year from 0 to 99 stays that literal year here, while Jet reads such a year as a
		/// two-digit year in the 1900s or 2000s.
		/// </summary>
		protected override object Rechne(object[] a) => new DateTime(Ganz(a[0]), 1, 1).AddMonths(Ganz(a[1]) - 1).AddDays(Ganz(a[2]) - 1).ToOADate();
	}

	[SqliteFunction(Name = "JET_YEAR", Arguments = 1, FuncType = FunctionType.Scalar)]
	internal sealed class JetYear : JetFunktion
	{
		protected override object Rechne(object[] a) => Leer(a[0]) ? null : (object)(long)Datum(a[0]).Year;
	}

	[SqliteFunction(Name = "JET_MONTH", Arguments = 1, FuncType = FunctionType.Scalar)]
	internal sealed class JetMonth : JetFunktion
	{
		protected override object Rechne(object[] a) => Leer(a[0]) ? null : (object)(long)Datum(a[0]).Month;
	}

	[SqliteFunction(Name = "JET_DAY", Arguments = 1, FuncType = FunctionType.Scalar)]
	internal sealed class JetDay : JetFunktion
	{
		protected override object Rechne(object[] a) => Leer(a[0]) ? null : (object)(long)Datum(a[0]).Day;
	}

	[SqliteFunction(Name = "JET_CLNG", Arguments = 1, FuncType = FunctionType.Scalar)]
	internal sealed class JetCLng : JetFunktion
	{
		protected override object Rechne(object[] a) => Leer(a[0]) ? null : (object)(long)Ganz(a[0]);
	}

	[SqliteFunction(Name = "JET_CDBL", Arguments = 1, FuncType = FunctionType.Scalar)]
	internal sealed class JetCDbl : JetFunktion
	{
		protected override object Rechne(object[] a) => Leer(a[0]) ? null : (object)Zahl(a[0]);
	}

	[SqliteFunction(Name = "JET_CSTR", Arguments = 1, FuncType = FunctionType.Scalar)]
	internal sealed class JetCStr : JetFunktion
	{
		protected override object Rechne(object[] a) => Leer(a[0]) ? null : Text(a[0]);
	}

	[SqliteFunction(Name = "JET_INT", Arguments = 1, FuncType = FunctionType.Scalar)]
	internal sealed class JetInt : JetFunktion
	{
		protected override object Rechne(object[] a) => Leer(a[0]) ? null : (object)Math.Floor(Zahl(a[0]));
	}

	[SqliteFunction(Name = "JET_FIX", Arguments = 1, FuncType = FunctionType.Scalar)]
	internal sealed class JetFix : JetFunktion
	{
		protected override object Rechne(object[] a) => Leer(a[0]) ? null : (object)Math.Truncate(Zahl(a[0]));
	}

	[SqliteFunction(Name = "JET_LEFT", Arguments = 2, FuncType = FunctionType.Scalar)]
	internal sealed class JetLeft : JetFunktion
	{
		protected override object Rechne(object[] a)
		{
			if (Leer(a[0])) return null;
			var s = Text(a[0]);
			return s.Substring(0, Math.Min(s.Length, Ganz(a[1])));
		}
	}

	[SqliteFunction(Name = "JET_RIGHT", Arguments = 2, FuncType = FunctionType.Scalar)]
	internal sealed class JetRight : JetFunktion
	{
		protected override object Rechne(object[] a)
		{
			if (Leer(a[0])) return null;
			var s = Text(a[0]);
			var n = Math.Min(s.Length, Ganz(a[1]));
			return s.Substring(s.Length - n);
		}
	}

	[SqliteFunction(Name = "JET_MID", Arguments = -1, FuncType = FunctionType.Scalar)]
	internal sealed class JetMid : JetFunktion
	{
		protected override object Rechne(object[] a)
		{
			if (Leer(a[0])) return null;
			var s = Text(a[0]);
			var start = Math.Min(s.Length, Ganz(a[1]) - 1);
			var länge = a.Length > 2 ? Math.Min(s.Length - start, Ganz(a[2])) : s.Length - start;
			return s.Substring(start, länge);
		}
	}

	[SqliteFunction(Name = "JET_INSTR", Arguments = -1, FuncType = FunctionType.Scalar)]
	internal sealed class JetInStr : JetFunktion
	{
		protected override object Rechne(object[] a)
		{
			var start = a.Length > 2 ? Ganz(a[0]) : 1;
			object s1 = a[a.Length - 2], s2 = a[a.Length - 1];
			if (Leer(s1) || Leer(s2)) return null;
			// When the start lies more than one past the end of the first text, IndexOf throws and
			// Invoke turns that into Null, where Jet's InStr returns 0.
			return (long)(Text(s1).IndexOf(Text(s2), start - 1, StringComparison.CurrentCultureIgnoreCase) + 1);
		}
	}

	/// <summary>a &amp; b: Null counts as empty text; only Null &amp; Null is Null.</summary>
	[SqliteFunction(Name = "JET_CONCAT", Arguments = -1, FuncType = FunctionType.Scalar)]
	internal sealed class JetConcat : JetFunktion
	{
		protected override object Rechne(object[] a)
		{
			var ergebnis = "";
			var alleLeer = true;
			foreach (var x in a)
			{
				if (Leer(x)) continue;
				alleLeer = false;
				ergebnis += Text(x);
			}
			return alleLeer ? null : ergebnis;
		}
	}
}
