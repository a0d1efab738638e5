// Stand-in for the Jet (Access) SQL engine behind System.Data.OleDb: splits Jet SQL text into
// tokens (words, [names], 'text', "text", #dates#, numbers, ? and @name parameters, symbols).
using System.Collections.Generic;
using System.Text;

namespace System.Data.OleDb
{
	internal enum TokArt { Wort, Name, Text, Zahl, Datum, Parameter, Symbol }

	internal sealed class Tok
	{
		public TokArt Art;
		public string Wert;

		public Tok(TokArt art, string wert) { Art = art; Wert = wert; }

		public bool Ist(string wort) => Art == TokArt.Wort && string.Equals(Wert, wort, StringComparison.OrdinalIgnoreCase);
		public bool IstSymbol(string s) => Art == TokArt.Symbol && Wert == s;
		public bool IstName => Art == TokArt.Wort || Art == TokArt.Name;
		public override string ToString() => Wert;
	}

	internal static class JetTokenizer
	{
		/// <summary>In Jet SQL "..." is text; in the SQLite schema text (<paramref name="schema"/>) it is a name.</summary>
		public static List<Tok> Zerlege(string sql, bool schema = false)
		{
			var liste = new List<Tok>();
			var i = 0;
			while (i < sql.Length)
			{
				var c = sql[i];
				var start = i;
				if (schema && c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
				{
					// Comments can stand in the schema text that the SQL files wrote.
					while (i < sql.Length && sql[i] != '\n') i++;
				}
				else if (char.IsWhiteSpace(c))
				{
					// Whitespace only separates tokens; the SQLite text is written anew.
					while (i < sql.Length && char.IsWhiteSpace(sql[i])) i++;
				}
				else if (c == '\'' || c == '"')
				{
					var wert = Zitat(sql, ref i, c, c);
					liste.Add(new Tok(c == '"' && schema ? TokArt.Name : TokArt.Text, wert));
				}
				else if (c == '[')
				{
					liste.Add(new Tok(TokArt.Name, Zitat(sql, ref i, '[', ']')));
				}
				else if (c == '`')
				{
					liste.Add(new Tok(TokArt.Name, Zitat(sql, ref i, '`', '`')));
				}
				else if (c == '#')
				{
					var ende = sql.IndexOf('#', i + 1);
					if (ende < 0) throw new InvalidOperationException("Datumsliteral ohne Ende: " + sql);
					liste.Add(new Tok(TokArt.Datum, sql.Substring(i + 1, ende - i - 1)));
					i = ende + 1;
				}
				else if (char.IsDigit(c) || (c == '.' && i + 1 < sql.Length && char.IsDigit(sql[i + 1])))
				{
					while (i < sql.Length && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
					if (i < sql.Length && (sql[i] == 'e' || sql[i] == 'E') && i + 1 < sql.Length && (char.IsDigit(sql[i + 1]) || sql[i + 1] == '-' || sql[i + 1] == '+'))
					{
						i += 2;
						while (i < sql.Length && char.IsDigit(sql[i])) i++;
					}
					liste.Add(new Tok(TokArt.Zahl, sql.Substring(start, i - start)));
				}
				else if (c == '?')
				{
					i++;
					liste.Add(new Tok(TokArt.Parameter, "?"));
				}
				else if (c == '@')
				{
					i++;
					if (i < sql.Length && sql[i] == '@')
					{
						// @@IDENTITY
						i++;
						while (i < sql.Length && IstWortzeichen(sql[i])) i++;
						liste.Add(new Tok(TokArt.Wort, sql.Substring(start, i - start)));
					}
					else
					{
						if (i < sql.Length && sql[i] == '[')
							Zitat(sql, ref i, '[', ']');
						else
							while (i < sql.Length && IstWortzeichen(sql[i])) i++;
						liste.Add(new Tok(TokArt.Parameter, sql.Substring(start, i - start)));
					}
				}
				else if (IstWortzeichen(c))
				{
					while (i < sql.Length && IstWortzeichen(sql[i])) i++;
					liste.Add(new Tok(TokArt.Wort, sql.Substring(start, i - start)));
				}
				else
				{
					var zwei = i + 1 < sql.Length ? sql.Substring(i, 2) : null;
					if (zwei == "<>" || zwei == "<=" || zwei == ">=" || zwei == "!=" || zwei == "||")
					{
						liste.Add(new Tok(TokArt.Symbol, zwei));
						i += 2;
					}
					else
					{
						liste.Add(new Tok(TokArt.Symbol, c.ToString()));
						i++;
					}
				}
			}
			return liste;
		}

		private static bool IstWortzeichen(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '$';

		private static string Zitat(string sql, ref int i, char auf, char zu)
		{
			var sb = new StringBuilder();
			i++;
			while (i < sql.Length)
			{
				if (sql[i] == zu)
				{
					// A doubled closing quote stands for itself.
					if (auf == zu && i + 1 < sql.Length && sql[i + 1] == zu)
					{
						sb.Append(zu);
						i += 2;
						continue;
					}
					i++;
					return sb.ToString();
				}
				sb.Append(sql[i]);
				i++;
			}
			throw new InvalidOperationException("Zeichenkette oder Name ohne Ende: " + sql);
		}

		/// <summary>SQLite text of a token list.</summary>
		public static string Text(IEnumerable<Tok> tokens)
		{
			var sb = new StringBuilder();
			Tok vorher = null;
			foreach (var t in tokens)
			{
				if (vorher != null && !vorher.IstSymbol(".") && !t.IstSymbol(".") && !t.IstSymbol(",") && !t.IstSymbol(")") && !vorher.IstSymbol("("))
					sb.Append(' ');
				vorher = t;
				switch (t.Art)
				{
					case TokArt.Name: sb.Append(NameSql(t.Wert)); break;
					case TokArt.Text: sb.Append('\'').Append(t.Wert.Replace("'", "''")).Append('\''); break;
					default: sb.Append(t.Wert); break;
				}
			}
			return sb.ToString();
		}

		public static string NameSql(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
	}
}
