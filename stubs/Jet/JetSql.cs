// Stand-in for the Jet (Access) SQL engine behind System.Data.OleDb: turns the Jet SQL that a
// command sends into SQLite SQL ([names], #dates#, &, True/False, TOP n, @@IDENTITY, Jet
// functions, DELETE *, UPDATE ... INNER JOIN ... SET, SELECT ... INTO); DDL goes to JetDdl.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace System.Data.OleDb
{
	/// <summary>One step of a translated statement: SQLite SQL, or work done through the command.</summary>
	internal sealed class JetSchritt
	{
		public string Sql;
		public Func<OleDbCommand, int> Aktion;
	}

	/// <summary>
	/// In the function table, CInt maps to the same function as CLng, so it lacks the overflow past
	/// the Integer range that Jet's CInt has. CCur becomes a plain double without Jet's rounding to
	/// four decimals. DateValue keeps the time part that Jet's DateValue drops.
	/// </summary>
	internal static class JetSql
	{
		/// <summary>Jet functions and their SQLite counterparts (JET_* are registered in JetFunktionen).</summary>
		private static readonly Dictionary<string, string> Funktionen = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ "NZ", "JET_NZ" }, { "ISNULL", "JET_ISNULL" }, { "DATE", "JET_DATE" }, { "NOW", "JET_NOW" },
			{ "CDATE", "JET_CDATE" }, { "DATEVALUE", "JET_CDATE" }, { "DATEADD", "JET_DATEADD" }, { "DATEDIFF", "JET_DATEDIFF" },
			{ "DATESERIAL", "JET_DATESERIAL" }, { "YEAR", "JET_YEAR" }, { "MONTH", "JET_MONTH" }, { "DAY", "JET_DAY" },
			{ "CINT", "JET_CLNG" }, { "CLNG", "JET_CLNG" }, { "CDBL", "JET_CDBL" }, { "CCUR", "JET_CDBL" }, { "CSTR", "JET_CSTR" },
			{ "INT", "JET_INT" }, { "FIX", "JET_FIX" }, { "LEN", "length" }, { "UCASE", "upper" }, { "LCASE", "lower" },
			{ "LEFT", "JET_LEFT" }, { "RIGHT", "JET_RIGHT" }, { "MID", "JET_MID" }, { "INSTR", "JET_INSTR" }, { "IIF", "iif" },
		};

		/// <summary>Words at which an operand of &amp; ends.</summary>
		private static readonly HashSet<string> Grenzwörter = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "ON", "SET", "AS", "WHEN", "THEN", "ELSE", "END", "HAVING", "BY",
			"VALUES", "LIKE", "IN", "IS", "BETWEEN", "DISTINCT", "CASE", "ORDER", "GROUP", "INTO", "UNION", "LIMIT", "ASC", "DESC",
		};

		public static List<JetSchritt> Übersetze(string jetSql, OleDbConnection verbindung, out int parameter)
		{
			parameter = 0;
			var t = JetTokenizer.Zerlege(jetSql);
			while (t.Count > 0 && t[t.Count - 1].IstSymbol(";"))
				t.RemoveAt(t.Count - 1);
			if (t.Count == 0)
				return new List<JetSchritt>();

			// ? and @name are bound by position, as Jet binds them.
			var nr = 0;
			foreach (var tok in t.Where(x => x.Art == TokArt.Parameter))
			{
				tok.Art = TokArt.Wort;
				tok.Wert = "@p" + nr++.ToString(CultureInfo.InvariantCulture);
			}
			parameter = nr;

			if (t[0].Ist("CREATE") && t.Count > 2 && t[1].Ist("TABLE"))
				return JetDdl.CreateTable(t);
			if (t[0].Ist("CREATE") && t.Count > 2 && (t[1].Ist("INDEX") || t[1].Ist("UNIQUE")))
				return Einzeln(JetDdl.CreateIndex(t));
			if (t[0].Ist("ALTER") && t.Count > 2 && t[1].Ist("TABLE"))
				return JetDdl.AlterTable(t);
			if (t[0].Ist("DROP") && t.Count > 2 && t[1].Ist("INDEX"))
				return Einzeln("DROP INDEX " + JetTokenizer.NameSql(t[2].Wert));

			if (t[0].Ist("SELECT"))
			{
				var into = Finde(t, 0, "INTO");
				if (into > 0)
					return SelectInto(t, into, verbindung);
			}
			if (t[0].Ist("DELETE"))
			{
				// DELETE * FROM / DELETE Tabelle.* FROM
				var from = Finde(t, 0, "FROM");
				if (from > 1)
					t.RemoveRange(1, from - 1);
			}
			if (t[0].Ist("UPDATE"))
				t = Update(t);

			Ausdrücke(t, verbindung);
			return Einzeln(JetTokenizer.Text(t));
		}

		private static List<JetSchritt> Einzeln(string sql) => new List<JetSchritt> { new JetSchritt { Sql = sql } };

		/// <summary>Rewrites the Jet forms inside expressions.</summary>
		public static void Ausdrücke(List<Tok> t, OleDbConnection verbindung)
		{
			for (var i = 0; i < t.Count; i++)
			{
				var tok = t[i];
				if (tok.Art == TokArt.Datum)
				{
					t[i] = new Tok(TokArt.Zahl, JetWerte.SqlZahl(JetWerte.DatumsLiteral(tok.Wert)));
				}
				else if (tok.Art == TokArt.Wort)
				{
					// Further down, MOD becomes SQLite's %, which truncates fractional operands to
					// integers where Jet's Mod rounds them: 11.5 Mod 4 gives 0 in Jet but 3 here.
					if (tok.Ist("TRUE"))
						t[i] = new Tok(TokArt.Zahl, "-1");
					else if (tok.Ist("FALSE"))
						t[i] = new Tok(TokArt.Zahl, "0");
					else if (tok.Wert.StartsWith("@@", StringComparison.Ordinal))
						t[i] = new Tok(TokArt.Zahl, (verbindung?.LetzteIdentität ?? 0).ToString(CultureInfo.InvariantCulture));
					else if (tok.Ist("DISTINCTROW"))
						t[i] = new Tok(TokArt.Wort, "DISTINCT");
					else if (tok.Ist("ALIKE"))
						t[i] = new Tok(TokArt.Wort, "LIKE");
					else if (tok.Ist("MOD"))
						t[i] = new Tok(TokArt.Symbol, "%");
					else if (i + 1 < t.Count && t[i + 1].IstSymbol("(") && (i == 0 || !t[i - 1].IstSymbol(".")) && Funktionen.TryGetValue(tok.Wert, out var f))
						t[i] = new Tok(TokArt.Wort, f);
				}
			}
			Top(t);
			Verkettung(t);
		}

		/// <summary>SELECT [DISTINCT] TOP n ... becomes SELECT [DISTINCT] ... LIMIT n.</summary>
		private static void Top(List<Tok> t)
		{
			for (var i = 0; i < t.Count; i++)
			{
				if (!t[i].Ist("SELECT"))
					continue;
				var k = i + 1;
				if (k < t.Count && (t[k].Ist("DISTINCT") || t[k].Ist("ALL")))
					k++;
				if (k + 1 >= t.Count || !t[k].Ist("TOP") || t[k + 1].Art != TokArt.Zahl)
					continue;
				// Jet's TOP also returns rows that tie with the last one under ORDER BY, so it can
				// return more than n rows; LIMIT n stops at exactly n.
				var n = t[k + 1].Wert;
				t.RemoveRange(k, 2);
				var ende = k;
				var tiefe = 0;
				for (; ende < t.Count; ende++)
				{
					if (t[ende].IstSymbol("(")) tiefe++;
					else if (t[ende].IstSymbol(")") && --tiefe < 0) break;
				}
				t.InsertRange(ende, new[] { new Tok(TokArt.Wort, "LIMIT"), new Tok(TokArt.Zahl, n) });
			}
		}

		/// <summary>a &amp; b &amp; c becomes JET_CONCAT(a, b, c): Null counts as empty text, as in Jet.</summary>
		private static void Verkettung(List<Tok> t)
		{
			int pos;
			while ((pos = t.FindIndex(x => x.IstSymbol("&"))) >= 0)
			{
				var links = pos;
				var tiefe = 0;
				while (links > 0)
				{
					var x = t[links - 1];
					if (x.IstSymbol(")")) tiefe++;
					else if (x.IstSymbol("(")) { if (tiefe == 0) break; tiefe--; }
					else if (tiefe == 0 && IstGrenze(x)) break;
					links--;
				}
				var rechts = pos;
				tiefe = 0;
				while (rechts + 1 < t.Count)
				{
					var x = t[rechts + 1];
					if (x.IstSymbol("(")) tiefe++;
					else if (x.IstSymbol(")")) { if (tiefe == 0) break; tiefe--; }
					else if (tiefe == 0 && IstGrenze(x) && !x.IstSymbol("&")) break;
					rechts++;
				}
				var teil = t.GetRange(links, rechts - links + 1);
				var neu = new List<Tok> { new Tok(TokArt.Wort, "JET_CONCAT"), new Tok(TokArt.Symbol, "(") };
				tiefe = 0;
				foreach (var x in teil)
				{
					if (x.IstSymbol("(")) tiefe++;
					if (x.IstSymbol(")")) tiefe--;
					neu.Add(tiefe == 0 && x.IstSymbol("&") ? new Tok(TokArt.Symbol, ",") : x);
				}
				neu.Add(new Tok(TokArt.Symbol, ")"));
				t.RemoveRange(links, teil.Count);
				t.InsertRange(links, neu);
			}
		}

		private static bool IstGrenze(Tok x)
		{
			if (x.Art == TokArt.Symbol)
				return x.Wert == "," || x.Wert == "=" || x.Wert == "<>" || x.Wert == "<" || x.Wert == ">" || x.Wert == "<=" || x.Wert == ">=" || x.Wert == "!=" || x.Wert == "&";
			return x.Art == TokArt.Wort && Grenzwörter.Contains(x.Wert);
		}

		/// <summary>
		/// UPDATE a INNER JOIN b ON c SET b.x = e WHERE w becomes UPDATE b SET x = e FROM a WHERE c AND (w);
		/// a qualified column left of = loses its table name.
		/// </summary>
		private static List<Tok> Update(List<Tok> t)
		{
			var set = Finde(t, 1, "SET");
			if (set < 0)
				return t;
			var where = Finde(t, set, "WHERE");
			var quelle = t.GetRange(1, set - 1);
			var zuweisungen = TeileBeiKomma(t.GetRange(set + 1, (where < 0 ? t.Count : where) - set - 1));
			var bedingung = where < 0 ? new List<Tok>() : t.GetRange(where + 1, t.Count - where - 1);

			var tabellen = new List<List<Tok>>();
			var onBedingungen = new List<List<Tok>>();
			var pos = 0;
			Join(quelle, ref pos, tabellen, onBedingungen);

			// Target: the table named left of the first =, else the first table.
			var ziel = 0;
			var erste = zuweisungen[0];
			if (erste.Count > 2 && erste[1].IstSymbol("."))
			{
				var i = tabellen.FindIndex(x => string.Equals(x[x.Count - 1].Wert, erste[0].Wert, StringComparison.OrdinalIgnoreCase));
				if (i >= 0) ziel = i;
			}
			var ergebnis = new List<Tok> { t[0] };
			ergebnis.AddRange(tabellen[ziel]);
			ergebnis.Add(new Tok(TokArt.Wort, "SET"));
			for (var i = 0; i < zuweisungen.Count; i++)
			{
				var z = zuweisungen[i];
				if (i > 0) ergebnis.Add(new Tok(TokArt.Symbol, ","));
				ergebnis.AddRange(z.Count > 2 && z[1].IstSymbol(".") ? z.Skip(2) : z);
			}
			if (tabellen.Count > 1)
			{
				ergebnis.Add(new Tok(TokArt.Wort, "FROM"));
				var erster = true;
				for (var i = 0; i < tabellen.Count; i++)
				{
					if (i == ziel) continue;
					if (!erster) ergebnis.Add(new Tok(TokArt.Symbol, ","));
					ergebnis.AddRange(tabellen[i]);
					erster = false;
				}
			}
			// Every ON condition is moved into WHERE, so LEFT and RIGHT joins in an UPDATE act as
			// inner joins here, unlike in Jet.
			var teile = onBedingungen.ToList();
			if (bedingung.Count > 0) teile.Add(bedingung);
			for (var i = 0; i < teile.Count; i++)
			{
				ergebnis.Add(new Tok(TokArt.Wort, i == 0 ? "WHERE" : "AND"));
				ergebnis.Add(new Tok(TokArt.Symbol, "("));
				ergebnis.AddRange(teile[i]);
				ergebnis.Add(new Tok(TokArt.Symbol, ")"));
			}
			return ergebnis;
		}

		/// <summary>Reads a Jet join (with its brackets) into its tables and ON conditions.</summary>
		private static void Join(List<Tok> t, ref int pos, List<List<Tok>> tabellen, List<List<Tok>> bedingungen)
		{
			Primär(t, ref pos, tabellen, bedingungen);
			while (pos < t.Count && !t[pos].IstSymbol(")"))
			{
				// INNER | LEFT [OUTER] | RIGHT [OUTER] JOIN
				var join = pos;
				while (join < t.Count && !t[join].Ist("JOIN")) join++;
				if (join >= t.Count)
				{
					pos = t.Count;
					break;
				}
				pos = join + 1;
				Primär(t, ref pos, tabellen, bedingungen);
				if (pos < t.Count && t[pos].Ist("ON"))
				{
					pos++;
					var start = pos;
					var tiefe = 0;
					for (; pos < t.Count; pos++)
					{
						if (t[pos].IstSymbol("(")) tiefe++;
						else if (t[pos].IstSymbol(")")) { if (tiefe == 0) break; tiefe--; }
						else if (tiefe == 0 && (t[pos].Ist("INNER") || t[pos].Ist("LEFT") || t[pos].Ist("RIGHT") || t[pos].Ist("JOIN"))) break;
					}
					bedingungen.Add(t.GetRange(start, pos - start));
				}
			}
		}

		private static void Primär(List<Tok> t, ref int pos, List<List<Tok>> tabellen, List<List<Tok>> bedingungen)
		{
			if (t[pos].IstSymbol("("))
			{
				pos++;
				Join(t, ref pos, tabellen, bedingungen);
				pos++;
				return;
			}
			var start = pos++;
			if (pos < t.Count && t[pos].Ist("AS")) pos += 2;
			else if (pos < t.Count && t[pos].Art == TokArt.Wort && !t[pos].Ist("INNER") && !t[pos].Ist("LEFT") && !t[pos].Ist("RIGHT") && !t[pos].Ist("ON") && !t[pos].Ist("JOIN")) pos++;
			tabellen.Add(t.GetRange(start, pos - start));
		}

		/// <summary>SELECT list INTO t FROM ... creates t with the column types of the query and fills it.</summary>
		private static List<JetSchritt> SelectInto(List<Tok> t, int into, OleDbConnection verbindung)
		{
			var ziel = t[into + 1].Wert;
			var abfrage = t.Take(into).Concat(t.Skip(into + 2)).ToList();
			Ausdrücke(abfrage, verbindung);
			var sql = JetTokenizer.Text(abfrage);
			return new List<JetSchritt>
			{
				new JetSchritt
				{
					Aktion = cmd =>
					{
						var spalten = new List<string>();
						using (var leser = cmd.LeseIntern(sql))
						{
							for (var i = 0; i < leser.FieldCount; i++)
							{
								var typ = leser.GetDataTypeName(i) ?? "";
								var jt = JetWerte.TypVon(typ);
								spalten.Add(JetTokenizer.NameSql(leser.GetName(i)) + (typ == "" ? "" : " " + typ) + (jt == JetTyp.Text || jt == JetTyp.Memo ? " COLLATE NOCASE" : ""));
							}
						}
						cmd.FühreAusIntern($"CREATE TABLE {JetTokenizer.NameSql(ziel)} ({string.Join(", ", spalten)})");
						return cmd.FühreAusIntern($"INSERT INTO {JetTokenizer.NameSql(ziel)} {sql}");
					}
				}
			};
		}

		/// <summary>Index of the word at bracket depth 0 from <paramref name="ab"/>, or -1.</summary>
		public static int Finde(List<Tok> t, int ab, string wort)
		{
			var tiefe = 0;
			for (var i = ab; i < t.Count; i++)
			{
				if (t[i].IstSymbol("(")) tiefe++;
				else if (t[i].IstSymbol(")")) tiefe--;
				else if (tiefe == 0 && t[i].Ist(wort)) return i;
			}
			return -1;
		}

		public static List<List<Tok>> TeileBeiKomma(List<Tok> t)
		{
			var teile = new List<List<Tok>> { new List<Tok>() };
			var tiefe = 0;
			foreach (var x in t)
			{
				if (x.IstSymbol("(")) tiefe++;
				else if (x.IstSymbol(")")) tiefe--;
				if (tiefe == 0 && x.IstSymbol(","))
					teile.Add(new List<Tok>());
				else
					teile[teile.Count - 1].Add(x);
			}
			return teile;
		}

		/// <summary>Index of the bracket that closes the one at <paramref name="auf"/>.</summary>
		public static int Schließt(List<Tok> t, int auf)
		{
			var tiefe = 0;
			for (var i = auf; i < t.Count; i++)
			{
				if (t[i].IstSymbol("(")) tiefe++;
				else if (t[i].IstSymbol(")") && --tiefe == 0) return i;
			}
			throw new InvalidOperationException("Klammer ohne Ende: " + JetTokenizer.Text(t));
		}
	}
}
