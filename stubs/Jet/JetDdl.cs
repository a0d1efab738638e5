// Stand-in for the Jet (Access) DDL behind System.Data.OleDb: CREATE TABLE with Jet types
// (COUNTER/Identity, Long, Text(n), Memo, YesNo, Currency, ...), CREATE INDEX, and ALTER TABLE
// ADD/DROP/ALTER COLUMN and ADD/DROP CONSTRAINT on SQLite. Relations are kept as named
// FOREIGN KEY clauses in the table's CREATE text; a change of them or of a column's type
// rewrites that text (SQLite has no ALTER for them), inside the open transaction.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace System.Data.OleDb
{
	internal static class JetDdl
	{
		private sealed class Spalte
		{
			public string Name;
			public string Typ;
			public bool Zähler;
			public bool IstText;
			public bool NichtNull;
			public bool Primär;
			public bool Eindeutig;
			public string Vorgabe;
			public readonly List<string> Beziehungen = new List<string>();

			public string Sql(bool zeilenId) =>
				JetTokenizer.NameSql(Name) + " " + Typ
				+ (zeilenId ? " PRIMARY KEY AUTOINCREMENT" : "")
				+ (IstText ? " COLLATE NOCASE" : "")
				+ (NichtNull ? " NOT NULL" : "")
				+ (Vorgabe != null ? " DEFAULT " + Vorgabe : "")
				+ (Primär && !zeilenId ? " PRIMARY KEY" : "")
				+ (Eindeutig ? " UNIQUE" : "");
		}

		#region CREATE

		public static List<JetSchritt> CreateTable(List<Tok> t)
		{
			var tabelle = t[2].Wert;
			var ende = JetSql.Schließt(t, 3);
			var spalten = new List<Spalte>();
			List<string> primär = null;
			string primärName = null;
			var zusatz = new List<string>();
			var indizes = new List<string>();
			foreach (var el in JetSql.TeileBeiKomma(t.GetRange(4, ende - 4)).Where(x => x.Count > 0))
			{
				var name = el[0].Ist("CONSTRAINT") ? el[1].Wert : null;
				var rest = name != null ? el.Skip(2).ToList() : el;
				if (rest[0].Ist("PRIMARY"))
				{
					primär = Namen(rest, 2);
					primärName = name;
				}
				else if (rest[0].Ist("UNIQUE"))
					indizes.Add(Index(name ?? "Idx_" + tabelle + indizes.Count, tabelle, Namen(rest, 1), true));
				else if (rest[0].Ist("FOREIGN"))
					zusatz.Add(Beziehung(name, tabelle, Namen(rest, 2), rest.Skip(rest.FindIndex(x => x.IstSymbol(")")) + 1).ToList()));
				else if (el[0].Ist("CHECK"))
					continue;
				else
					spalten.Add(LeseSpalte(el, tabelle));
			}

			// A counter that is (or may become) the key is SQLite's row id, so it numbers new rows.
			var zähler = spalten.Where(x => x.Zähler).ToList();
			var zeilenId = zähler.Count == 1 && (primär == null || (primär.Count == 1 && string.Equals(primär[0], zähler[0].Name, StringComparison.OrdinalIgnoreCase))) && !spalten.Any(x => x.Primär && !x.Zähler)
				? zähler[0] : null;
			// When the counter is not taken as the row id, for example because another column is
			// the key, it stays a plain INTEGER that new rows leave null. Jet numbers a COUNTER
			// column whether or not it is the key.
			if (zeilenId != null)
				primär = null;

			var elemente = spalten.Select(s => s.Sql(s == zeilenId)).ToList();
			if (primär != null)
				elemente.Add((primärName != null ? "CONSTRAINT " + JetTokenizer.NameSql(primärName) + " " : "") + "PRIMARY KEY (" + string.Join(", ", primär.Select(JetTokenizer.NameSql)) + ")");
			elemente.AddRange(spalten.SelectMany(s => s.Beziehungen));
			elemente.AddRange(zusatz);

			var schritte = new List<JetSchritt> { new JetSchritt { Sql = TabellenSql(tabelle, elemente) } };
			schritte.AddRange(indizes.Select(x => new JetSchritt { Sql = x }));
			return schritte;
		}

		public static string CreateIndex(List<Tok> t)
		{
			// The WITH options of CREATE INDEX (PRIMARY, DISALLOW NULL, IGNORE NULL) are cut off
			// here, so the index becomes neither a primary key nor null-rejecting. Jet applies
			// those options.
			var with = JetSql.Finde(t, 0, "WITH");
			if (with > 0)
				t.RemoveRange(with, t.Count - with);
			return JetTokenizer.Text(t);
		}

		private static string TabellenSql(string tabelle, IEnumerable<string> elemente) =>
			"CREATE TABLE " + JetTokenizer.NameSql(tabelle) + " (\n  " + string.Join(",\n  ", elemente) + "\n)";

		private static string Index(string name, string tabelle, List<string> spalten, bool eindeutig) =>
			"CREATE " + (eindeutig ? "UNIQUE " : "") + "INDEX " + JetTokenizer.NameSql(name) + " ON " + JetTokenizer.NameSql(tabelle)
			+ " (" + string.Join(", ", spalten.Select(JetTokenizer.NameSql)) + ")";

		/// <summary>Names in the brackets that follow position <paramref name="ab"/>.</summary>
		private static List<string> Namen(List<Tok> t, int ab)
		{
			var auf = t.FindIndex(ab, x => x.IstSymbol("("));
			var zu = JetSql.Schließt(t, auf);
			return t.GetRange(auf + 1, zu - auf - 1).Where(x => x.IstName && !x.Ist("ASC") && !x.Ist("DESC")).Select(x => x.Wert).ToList();
		}

		/// <summary>FOREIGN KEY clause; <paramref name="rest"/> starts at REFERENCES.</summary>
		private static string Beziehung(string name, string tabelle, List<string> spalten, List<Tok> rest)
		{
			var ziel = rest[1].Wert;
			var zielSpalten = rest.Count > 2 && rest[2].IstSymbol("(") ? Namen(rest, 2) : null;
			var regeln = "";
			for (var i = 0; i < rest.Count; i++)
			{
				if (!rest[i].Ist("ON") || i + 2 >= rest.Count)
					continue;
				var aktion = rest[i + 2].Ist("SET") && i + 3 < rest.Count ? "SET " + rest[i + 3].Wert.ToUpperInvariant() : rest[i + 2].Wert.ToUpperInvariant();
				regeln += " ON " + rest[i + 1].Wert.ToUpperInvariant() + " " + aktion;
			}
			name = name ?? "FK_" + tabelle + string.Join("", spalten);
			return "CONSTRAINT " + JetTokenizer.NameSql(name) + " FOREIGN KEY (" + string.Join(", ", spalten.Select(JetTokenizer.NameSql)) + ") REFERENCES "
				+ JetTokenizer.NameSql(ziel) + (zielSpalten != null ? " (" + string.Join(", ", zielSpalten.Select(JetTokenizer.NameSql)) + ")" : "") + regeln;
		}

		private static Spalte LeseSpalte(List<Tok> t, string tabelle)
		{
			var s = new Spalte { Name = t[0].Wert };
			var i = 1;
			var typ = i < t.Count && t[i].Art == TokArt.Wort ? t[i++].Wert.ToUpperInvariant() : "";
			List<Tok> größe = null;
			if (i < t.Count && t[i].IstSymbol("("))
			{
				var zu = JetSql.Schließt(t, i);
				größe = t.GetRange(i + 1, zu - i - 1);
				i = zu + 1;
			}
			s.Typ = SqlTyp(typ, größe, out s.Zähler, out s.IstText);
			var numerisch = !s.IstText && JetWerte.TypVon(s.Typ) != JetTyp.Unbekannt && JetWerte.TypVon(s.Typ) != JetTyp.Binär && JetWerte.TypVon(s.Typ) != JetTyp.Guid;
			string name = null;
			while (i < t.Count)
			{
				if (t[i].Ist("WITH")) i += 2;
				else if (t[i].Ist("NOT") && i + 1 < t.Count && t[i + 1].Ist("NULL")) { s.NichtNull = true; i += 2; }
				else if (t[i].Ist("NULL")) i++;
				else if (t[i].Ist("PRIMARY")) { s.Primär = true; i += 2; }
				else if (t[i].Ist("UNIQUE")) { s.Eindeutig = true; i++; }
				else if (t[i].Ist("CONSTRAINT")) { name = t[i + 1].Wert; i += 2; }
				else if (t[i].Ist("DEFAULT"))
				{
					i++;
					var start = i;
					if (t[i].IstSymbol("-") || t[i].IstSymbol("+")) i++;
					if (t[i].IstSymbol("(")) i = JetSql.Schließt(t, i);
					else if (i + 1 < t.Count && t[i + 1].IstSymbol("(")) i = JetSql.Schließt(t, i + 1);
					i++;
					s.Vorgabe = Vorgabe(t.GetRange(start, i - start), numerisch);
				}
				else if (t[i].Ist("REFERENCES"))
				{
					var rest = t.Skip(i).ToList();
					s.Beziehungen.Add(Beziehung(name, tabelle, new List<string> { s.Name }, rest));
					name = null;
					i = t.Count;
				}
				else i++;
			}
			return s;
		}

		/// <summary>SQLite type for a Jet type; counters and text are marked.</summary>
		private static string SqlTyp(string typ, List<Tok> größe, out bool zähler, out bool text)
		{
			zähler = false;
			text = false;
			var n = größe?.FirstOrDefault(x => x.Art == TokArt.Zahl)?.Wert;
			switch (typ)
			{
				case "COUNTER": case "AUTOINCREMENT": case "IDENTITY":
					zähler = true;
					return "INTEGER";
				case "LONG": case "INT": case "INTEGER": case "INTEGER4": return "INTEGER";
				case "SHORT": case "SMALLINT": case "INTEGER2": return "SMALLINT";
				case "BYTE": case "TINYINT": case "INTEGER1": return "TINYINT";
				case "SINGLE": case "REAL": case "FLOAT4": case "IEEESINGLE": return "SINGLE";
				case "DOUBLE": case "FLOAT": case "FLOAT8": case "NUMBER": case "IEEEDOUBLE": return "DOUBLE";
				case "CURRENCY": case "MONEY": return "CURRENCY";
				case "DECIMAL": case "NUMERIC": case "DEC": return "DECIMAL" + (größe != null ? "(" + JetTokenizer.Text(größe) + ")" : "");
				case "DATETIME": case "DATE": case "TIME": case "TIMESTAMP": return "DATETIME";
				case "YESNO": case "BIT": case "LOGICAL": case "LOGICAL1": case "BOOLEAN": return "YESNO";
				case "GUID": case "UNIQUEIDENTIFIER": return "GUID";
				case "BINARY": case "VARBINARY": return "VARBINARY" + (n != null ? "(" + n + ")" : "");
				case "LONGBINARY": case "OLEOBJECT": case "GENERAL": case "IMAGE": return "LONGBINARY";
				case "TEXT": case "VARCHAR": case "NVARCHAR": case "CHAR": case "NCHAR": case "CHARACTER": case "STRING": case "ALPHANUMERIC":
					text = true;
					// TEXT without a size is a Memo field, CHAR without a size has 255 characters.
					if (n == null && typ == "TEXT") return "LONGTEXT";
					return "VARCHAR(" + (n ?? "255") + ")";
				case "MEMO": case "LONGTEXT": case "LONGCHAR": case "NOTE": case "NTEXT":
					text = true;
					return "LONGTEXT";
				default:
					throw new InvalidOperationException($"Jet-Datentyp '{typ}' ist unbekannt.");
			}
		}

		private static string Vorgabe(List<Tok> t, bool numerisch)
		{
			var text = JetTokenizer.Text(t);
			if (t.Count == 1)
			{
				var x = t[0];
				if (x.Ist("TRUE") || x.Ist("YES") || x.Ist("ON")) return "-1";
				if (x.Ist("FALSE") || x.Ist("NO") || x.Ist("OFF")) return "0";
				if (x.Art == TokArt.Datum) return JetWerte.SqlZahl(JetWerte.DatumsLiteral(x.Wert));
				if (x.Art == TokArt.Text && numerisch && double.TryParse(x.Wert, NumberStyles.Float, CultureInfo.InvariantCulture, out var z)) return JetWerte.SqlZahl(z);
			}
			return t.Count == 2 && t[1].Art == TokArt.Zahl ? t[0].Wert + t[1].Wert : text;
		}

		#endregion

		#region ALTER

		public static List<JetSchritt> AlterTable(List<Tok> t)
		{
			var tabelle = t[2].Wert;
			var teile = JetSql.TeileBeiKomma(t.Skip(3).ToList());
			return new List<JetSchritt>
			{
				new JetSchritt
				{
					Aktion = cmd =>
					{
						string verb = null;
						foreach (var roh in teile.Where(x => x.Count > 0))
						{
							var teil = roh;
							if (teil[0].Ist("ADD") || teil[0].Ist("DROP") || teil[0].Ist("ALTER"))
							{
								verb = teil[0].Wert.ToUpperInvariant();
								teil = teil.Skip(1).ToList();
							}
							var istConstraint = teil[0].Ist("CONSTRAINT") || teil[0].Ist("PRIMARY") || teil[0].Ist("UNIQUE") || teil[0].Ist("FOREIGN");
							if (teil[0].Ist("COLUMN"))
								teil = teil.Skip(1).ToList();
							var name = TabellenName(cmd, tabelle);
							switch (verb)
							{
								case "ADD" when istConstraint: AddConstraint(cmd, name, teil); break;
								case "ADD": AddColumn(cmd, name, teil); break;
								case "DROP" when teil[0].Ist("CONSTRAINT"): DropConstraint(cmd, name, teil[1].Wert); break;
								case "DROP": cmd.FühreAusIntern($"ALTER TABLE {JetTokenizer.NameSql(name)} DROP COLUMN {JetTokenizer.NameSql(teil[0].Wert)}"); break;
								case "ALTER": AlterColumn(cmd, name, teil); break;
								default: throw new InvalidOperationException("ALTER TABLE ohne ADD, DROP oder ALTER: " + JetTokenizer.Text(t));
							}
						}
						return 0;
					}
				}
			};
		}

		private static void AddColumn(OleDbCommand cmd, string tabelle, List<Tok> t)
		{
			var s = LeseSpalte(t, tabelle);
			var tab = JetTokenizer.NameSql(tabelle);
			var spalte = JetTokenizer.NameSql(s.Name);
			if (s.Zähler)
			{
				// SQLite cannot add a row id; existing rows are numbered from 1 in their order.
				cmd.FühreAusIntern($"ALTER TABLE {tab} ADD COLUMN {spalte} INTEGER");
				// After this the column is a plain INTEGER, so rows inserted later get no number.
				// A Jet COUNTER column keeps numbering new rows.
				cmd.FühreAusIntern($"UPDATE {tab} SET {spalte} = rowid");
				return;
			}
			// SQLite adds NOT NULL only with a default, and no key; those follow as an edit or an index.
			var nichtNull = s.NichtNull && s.Vorgabe == null;
			var primär = s.Primär;
			var eindeutig = s.Eindeutig;
			s.NichtNull &= !nichtNull;
			s.Primär = s.Eindeutig = false;
			var beziehungen = s.Beziehungen.ToList();
			s.Beziehungen.Clear();
			cmd.FühreAusIntern($"ALTER TABLE {tab} ADD COLUMN {s.Sql(false)}");
			if (nichtNull)
			{
				s.NichtNull = true;
				ÄndereElemente(cmd, tabelle, el => ErsetzeSpalte(el, s.Name, alt => s.Sql(false)));
			}
			// In this stub a key added with a column is only a unique index, so the column still
			// takes NULLs and the table gets no primary key. A Jet primary key rejects NULL in its
			// columns.
			if (primär || eindeutig)
				cmd.FühreAusIntern(Index((primär ? "PrimaryKey_" : "Idx_") + tabelle + s.Name, tabelle, new List<string> { s.Name }, true));
			if (beziehungen.Count > 0)
				ÄndereElemente(cmd, tabelle, el => el.AddRange(beziehungen));
		}

		private static void AddConstraint(OleDbCommand cmd, string tabelle, List<Tok> t)
		{
			var name = t[0].Ist("CONSTRAINT") ? t[1].Wert : null;
			var rest = name != null ? t.Skip(2).ToList() : t;
			if (rest[0].Ist("PRIMARY") || rest[0].Ist("UNIQUE"))
			{
				// In this stub an added PRIMARY KEY becomes only a unique index, so its columns
				// still take NULLs, which a Jet primary key would reject.
				cmd.FühreAusIntern(Index(name ?? "PrimaryKey_" + tabelle, tabelle, Namen(rest, 1), true));
				return;
			}
			var beziehung = Beziehung(name, tabelle, Namen(rest, 2), rest.Skip(rest.FindIndex(x => x.IstSymbol(")")) + 1).ToList());
			if (FremdschlüsselNamen(cmd.Verbindung).Any(x => string.Equals(x, name, StringComparison.OrdinalIgnoreCase)))
				throw new InvalidOperationException($"Die Beziehung '{name}' existiert bereits.");
			ÄndereElemente(cmd, tabelle, el => el.Add(beziehung));
		}

		private static void DropConstraint(OleDbCommand cmd, string tabelle, string name)
		{
			var index = cmd.Verbindung.Liste("SELECT name FROM sqlite_master WHERE type = 'index' AND tbl_name = @p0", tabelle)
				.FirstOrDefault(x => string.Equals(x, name, StringComparison.OrdinalIgnoreCase));
			if (index != null)
			{
				cmd.FühreAusIntern("DROP INDEX " + JetTokenizer.NameSql(index));
				return;
			}
			var gefunden = false;
			ÄndereElemente(cmd, tabelle, el => gefunden = el.RemoveAll(x => string.Equals(Beziehungsname(x), name, StringComparison.OrdinalIgnoreCase)) > 0);
			if (!gefunden)
				throw new InvalidOperationException($"Die Beziehung oder der Index '{name}' von Tabelle '{tabelle}' existiert nicht.");
		}

		private static void AlterColumn(OleDbCommand cmd, string tabelle, List<Tok> t)
		{
			var spalte = t[0].Wert;
			if (t.Count > 2 && t[1].Ist("DROP") && t[2].Ist("DEFAULT"))
			{
				ÄndereElemente(cmd, tabelle, el => ErsetzeSpalte(el, spalte, alt => OhneVorgabe(alt)));
				return;
			}
			if (t.Count > 3 && t[1].Ist("SET") && t[2].Ist("DEFAULT"))
			{
				var vorgabe = Vorgabe(t.Skip(3).ToList(), false);
				ÄndereElemente(cmd, tabelle, el => ErsetzeSpalte(el, spalte, alt => OhneVorgabe(alt) + " DEFAULT " + vorgabe));
				return;
			}
			// A change of type here rewrites only the CREATE text, and the values already stored
			// stay as they were. Jet converts the existing data to the new type and fails on
			// values that do not convert.
			var neu = LeseSpalte(t, tabelle);
			ÄndereElemente(cmd, tabelle, el => ErsetzeSpalte(el, spalte, alt =>
			{
				var altToks = JetTokenizer.Zerlege(alt, true);
				var vorgabe = altToks.FindIndex(x => x.Ist("DEFAULT"));
				if (neu.Vorgabe == null && vorgabe > 0)
					neu.Vorgabe = JetTokenizer.Text(altToks.Skip(vorgabe + 1).TakeWhile(x => !x.Ist("PRIMARY") && !x.Ist("UNIQUE") && !x.Ist("NOT") && !x.Ist("COLLATE")));
				var zeilenId = altToks.Any(x => x.Ist("AUTOINCREMENT"));
				if (zeilenId) neu.Typ = "INTEGER";
				neu.Primär |= altToks.Any(x => x.Ist("PRIMARY")) && !zeilenId;
				return neu.Sql(zeilenId);
			}));
		}

		private static string OhneVorgabe(string spalte)
		{
			var t = JetTokenizer.Zerlege(spalte, true);
			var i = t.FindIndex(x => x.Ist("DEFAULT"));
			if (i < 0) return spalte;
			var ende = i + 1;
			if (t[ende].IstSymbol("-") || t[ende].IstSymbol("+")) ende++;
			if (t[ende].IstSymbol("(")) ende = JetSql.Schließt(t, ende);
			t.RemoveRange(i, ende - i + 1);
			return JetTokenizer.Text(t);
		}

		private static void ErsetzeSpalte(List<string> elemente, string spalte, Func<string, string> neu)
		{
			var i = elemente.FindIndex(x =>
			{
				var t = JetTokenizer.Zerlege(x, true);
				return t[0].IstName && !t[0].Ist("CONSTRAINT") && !t[0].Ist("PRIMARY") && !t[0].Ist("UNIQUE") && !t[0].Ist("FOREIGN") && !t[0].Ist("CHECK")
					&& string.Equals(t[0].Wert, spalte, StringComparison.OrdinalIgnoreCase);
			});
			if (i < 0)
				throw new InvalidOperationException($"Die Spalte '{spalte}' existiert nicht.");
			elemente[i] = neu(elemente[i]);
		}

		#endregion

		#region Schema

		/// <summary>Name of the table as the file writes it (Jet compares names without case).</summary>
		public static string TabellenName(OleDbCommand cmd, string tabelle) =>
			cmd.Verbindung.Liste("SELECT name FROM sqlite_master WHERE type = 'table'").FirstOrDefault(x => string.Equals(x, tabelle, StringComparison.OrdinalIgnoreCase))
			?? throw new InvalidOperationException($"Die Tabelle '{tabelle}' existiert nicht.");

		/// <summary>The column and constraint clauses of a table's CREATE text.</summary>
		public static List<string> Elemente(string createSql)
		{
			var t = JetTokenizer.Zerlege(createSql, true);
			var auf = t.FindIndex(x => x.IstSymbol("("));
			var zu = JetSql.Schließt(t, auf);
			return JetSql.TeileBeiKomma(t.GetRange(auf + 1, zu - auf - 1)).Where(x => x.Count > 0).Select(JetTokenizer.Text).ToList();
		}

		/// <summary>Rewrites a table's CREATE text in sqlite_master; the schema version makes SQLite read it anew.</summary>
		private static void ÄndereElemente(OleDbCommand cmd, string tabelle, Action<List<string>> änderung)
		{
			var v = cmd.Verbindung;
			var sql = v.Liste("SELECT sql FROM sqlite_master WHERE type = 'table' AND name = @p0", tabelle).Single();
			var elemente = Elemente(sql);
			änderung(elemente);
			var version = Convert.ToInt64(v.Liste("PRAGMA schema_version").Single(), CultureInfo.InvariantCulture);
			cmd.FühreAusIntern("PRAGMA writable_schema = ON");
			try
			{
				v.Ausführen("UPDATE sqlite_master SET sql = @p0 WHERE type = 'table' AND name = @p1", TabellenSql(tabelle, elemente), tabelle);
			}
			finally
			{
				cmd.FühreAusIntern("PRAGMA writable_schema = OFF");
			}
			cmd.FühreAusIntern("PRAGMA schema_version = " + (version + 1).ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>Name of a CONSTRAINT ... FOREIGN KEY clause, else null.</summary>
		public static string Beziehungsname(string element)
		{
			var t = JetTokenizer.Zerlege(element, true);
			return t.Count > 3 && t[0].Ist("CONSTRAINT") && t[2].Ist("FOREIGN") ? t[1].Wert : null;
		}

		private static IEnumerable<string> FremdschlüsselNamen(OleDbConnection v) =>
			v.Liste("SELECT sql FROM sqlite_master WHERE type = 'table' AND sql IS NOT NULL").SelectMany(Elemente).Select(Beziehungsname).Where(x => x != null);

		/// <summary>Rows of the OLE DB foreign key schema (one per column of a relation).</summary>
		public static IEnumerable<(string Name, string Tabelle, string Spalte, string Ziel, string ZielSpalte, int Nr, string Update, string Delete)> Fremdschlüssel(OleDbConnection v)
		{
			foreach (var tabelle in v.Liste("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%' ORDER BY name"))
			{
				var sql = v.Liste("SELECT sql FROM sqlite_master WHERE type = 'table' AND name = @p0", tabelle).Single();
				foreach (var el in Elemente(sql))
				{
					var name = Beziehungsname(el);
					if (name == null) continue;
					var t = JetTokenizer.Zerlege(el, true);
					var spalten = Namen(t, 3);
					var refs = t.FindIndex(x => x.Ist("REFERENCES"));
					var ziel = t[refs + 1].Wert;
					// When the relation lists no target columns, this stub assumes a column named
					// Id. Jet refers to the target table's primary key, whatever its name.
					var zielSpalten = refs + 2 < t.Count && t[refs + 2].IstSymbol("(") ? Namen(t, refs + 2) : new List<string> { "Id" };
					string regel(string art)
					{
						var i = t.FindIndex(x => x.Ist(art));
						return i > 0 && t[i - 1].Ist("ON") ? (t[i + 1].Ist("SET") ? "SET " + t[i + 2].Wert : t[i + 1].Wert).ToUpperInvariant() : "NO ACTION";
					}
					for (var i = 0; i < spalten.Count; i++)
						yield return (name, tabelle, spalten[i], ziel, i < zielSpalten.Count ? zielSpalten[i] : null, i + 1, regel("UPDATE"), regel("DELETE"));
				}
			}
		}

		#endregion
	}
}
