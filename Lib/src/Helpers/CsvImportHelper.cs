/*
 * Reads delimited text lines and turns each row into a dictionary keyed by header names or by
 * generated FeldN names. TexterkennungErmitteln, Trennzeichenermitteln and GetKopfZeileNr guess
 * the quote character, separator and header line from the first lines. GetData then splits the
 * rows by a CsvSpaltenFormat and records problems in a shared buffer that GetLastErrors reads.
 * GetKontoauszugPositionen maps such rows onto ImportKontoauszugViewModel entries, converting
 * amounts and dates and wrapping any failure with its row number.
 */
using Lib.Extensions;
using Lib.ViewModels;
using Lib.ViewModels.CsvImport;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CsvImportKontoauszüge = Lib.ViewModels.CsvImport.CsvImportKontoauszüge;

namespace Lib.Helpers
{
  public class CsvImportHelper
  {
    /// <summary>
    /// Every detection method and GetData indexes this array, while line numbers in
    /// CsvSpaltenFormat are 1-based.
    /// </summary>
    private readonly string[] _lines;
    /// <summary>
    /// GetData clears and refills this buffer, so GetLastErrors reflects only the most recent
    /// GetData call.
    /// </summary>
    private StringBuilder _stringBuilder;
    
    /// <summary>
    /// Einlesen von der Datei
    /// </summary>
    /// <param name="path"></param>
    public CsvImportHelper(string path)
    {
      if (!File.Exists(path))
      {
        throw new ApplicationException("Datei '" + path + "' existiert nicht!");
      }
      Ini();
      // Code page 1252 is always used, whatever encoding the file actually has.
      var encoding = Encoding.GetEncoding(1252);
      _lines = File.ReadAllLines(path, encoding);
    }

    /// <summary>
    /// Übernahme der bereits eingelesenen Zeilen
    /// </summary>
    /// <param name="lines"></param>
    public CsvImportHelper(string[] lines)
    {
      Ini();
      _lines = lines;
    }

    private void Ini()
    {
      _stringBuilder = new StringBuilder();
    }

    /// <summary>
    /// Letzte aufgetretenen Fehler
    /// </summary>
    /// <returns></returns>
    public string GetLastErrors()
    {
      return _stringBuilder.ToString();
    }

    /// <summary>
    /// Liefert die Daten zum importieren
    /// </summary>
    /// <param name="format">das Format des Imports</param>
    /// <returns>Dictionary</returns>
    public IEnumerable<IDictionary> GetData(CsvSpaltenFormat format)
    {
       _stringBuilder.Clear();

      List<IDictionary> result = new List<IDictionary>();

      // An ErsteZeileNr past the end is reset to 1 on the caller's format object itself, and the
      // reset is noted as a warning.
      if (_lines.Length < format.ErsteZeileNr)
      {
        _stringBuilder.AppendLine(String.Format("Die Datei hat nur {0} Zeilen! Nehme 1!", _lines.Length));
        format.ErsteZeileNr = 1;
      }

      // Column names always come from line ErsteZeileNr; without a header, that same line yields
      // FeldN names and is also read as the first data row.
      List<string> spaltenBezeichnungen = GetSpaltenBezeichnungen(_lines[format.ErsteZeileNr - 1], format);

      var start = format.KopfzeileVorhanden ? format.ErsteZeileNr + 1 : format.ErsteZeileNr;
      for (int lineNumber = start; lineNumber <= _lines.Length; lineNumber++)
      {
        List<string> splitted = GetSplitted(_lines[lineNumber - 1], format.Texterkennungszeichen, format.Trennzeichen);

        if (splitted.Count != spaltenBezeichnungen.Count)
        {
          _stringBuilder.AppendLine(String.Format("Zeile {0} hat {1} Felder. Soll {2} (nach Bezeichnungen)!", 
            lineNumber-start+1, splitted.Count, spaltenBezeichnungen.Count));
        }

        // Fields beyond the shorter list are dropped, so a short row lacks keys for its trailing
        // columns; a repeated column name keeps the later field's value.
        int max = Math.Min(splitted.Count, spaltenBezeichnungen.Count);
        Dictionary<string, object> dict = new Dictionary<string, object>();
        for (int valueNo = 0; valueNo < max; valueNo++)
        {
          dict[spaltenBezeichnungen[valueNo]] = splitted[valueNo];
        }
        result.Add(dict);
      }

      return result;
    }
    /// <summary>
    /// Liefert die ermittelte Texterkennung oder null wenn nicht vorhanden
    /// </summary>
    /// <returns></returns>
    public char? TexterkennungErmitteln()
    {
      if (_lines == null)
      {
        throw new Exception("_lines sind null");
      }
      if (_lines.Length == 0)
      {
        throw new Exception("Die Datei enthält keine Daten!");
      }

      // A quote character counts when it appears at least twice in the first line. Double quote is
      // tried before single quote, and null means rows are split without quote handling.
      char? result = null;
      if (IstEsTexterkennung('"'))
      {
        result = '"';
      }
      else if (IstEsTexterkennung('\''))
      {
        result = '\'';
      }

      return result;
    }

    /// <summary>
    /// Versucht das amllige Trennzeichen zu finden
    /// ?->nicht eindeutig
    /// </summary>
    /// <returns></returns>
    public char Trennzeichenermitteln()
    {
      // A candidate must occur in the first line and also in the second, if there is one. Tab is
      // tried before semicolon, and space is returned as the fallback even if no space occurs.
      if (IstEsTrennzeichen('\t'))
      {
        return '\t';
      }
      if (IstEsTrennzeichen(';'))
      {
        return ';';
      }
      return ' ';
    }
    
    /// <summary>
    /// Liefert die Nummer der Kopfzeile oder null, wenn nicht vorhanden.
    /// Wird geprüft wird die erste bis inkl dritte Zeile.
    /// </summary>
    /// <returns></returns>
    public int? GetKopfZeileNr()
    {
      var trennzeichen = Trennzeichenermitteln();
      var erkennung = TexterkennungErmitteln();
      int maxZeilen = Math.Min(_lines.Length, 3);
      for (int zeileNr = 0; zeileNr < maxZeilen; zeileNr++)
      {
        var sp = GetSplitted(_lines[zeileNr], erkennung, trennzeichen);
        if (AlleBezeichnungenOk(sp))
        {
          return zeileNr + 1;
        }
      }
      return null;
    }

    /// <summary>
    /// Überprüft, ob alle Bezeichnungen OK sind
    /// </summary>
    /// <param name="bezeichnungen"></param>
    /// <returns></returns>
    private bool AlleBezeichnungenOk(List<string> bezeichnungen)
    {
      foreach (var item in bezeichnungen)
      {
        if (!BezeichnungIstOk(item))
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Prüft, ob es sich beim Zeichen um List Trennzeichen handelt
    /// </summary>
    /// <param name="ch">Zufallszeichen</param>
    /// <returns>true, wenn es sich tatsächlich um ein vorkommendes Trennzeichen handelt</returns>
    private bool IstEsTrennzeichen(char ch)
    {
      int count1 = _lines[0].Count(x => x == ch);
      // In a single-line file the second count repeats the first, so that one line alone decides.
      int count2 = _lines.Length > 1 ? _lines[1].Count(x => x == ch) : count1;
      return count1 > 0 && count2 > 0;
    }

    private bool IstEsTexterkennung(char ch)
    {
      return _lines[0].Count(x => x == ch) > 1;
    }

    /// <summary>
    /// In der Kopfzeile sind die Bezeichnungen der Spalten enthalten!
    /// ggf. Feld3 usw wenn die Bezeichnung nicht enthalten ist
    /// </summary>
    /// <param name="zeile"></param>
    /// <param name="format"></param>
    /// <returns></returns>
    public static List<string> GetSpaltenBezeichnungen(string zeile, CsvSpaltenFormat format)
    {
      return GetSpaltenBezeichnungen(zeile, format.Texterkennungszeichen, format.Trennzeichen, format.KopfzeileVorhanden);
    }

    /// <summary>
    /// In der Kopfzeile sind die Bezeichnungen der Spalten enthalten!
    /// ggf. Feld3 usw wenn die Bezeichnung nicht enthalten ist
    /// </summary>
    /// <param name="zeile">Zeile des Textes/CSV</param>
    /// <param name="texterkennung">Code der Texterkennung</param>
    /// <param name="trennzeichen">Code des Trennzeichens</param>
    /// <param name="kopfzeileVorhanden">wenn nicht, alle Felder haben statt ihrenr Bezeichnung nur die Nummer!</param>
    /// <returns></returns>
    public static List<string> GetSpaltenBezeichnungen(string zeile, char? texterkennung, char trennzeichen, bool kopfzeileVorhanden)
    {
      List<string> result = new List<string>();

      List<string> splitted = GetSplitted(zeile, texterkennung, trennzeichen);
      for (int spaltenNr = 0; spaltenNr < splitted.Count; spaltenNr++)
      {
        // A header field keeps its text only if kopfzeileVorhanden is set and the field matches
        // PropertNameRegex; otherwise its 1-based position is used, so a failing third field
        // becomes Feld3.
        var bez = kopfzeileVorhanden
                  && DataSourceCreator.PropertNameRegex.IsMatch(splitted[spaltenNr], 0)
                    ? splitted[spaltenNr]
                    : String.Format("Feld{0}", spaltenNr + 1);
        result.Add(bez);
      }

      return result;
    }

    /// <summary>
    /// Prüft, ob die Bezeichnung der Spalte OK ist
    /// </summary>
    /// <param name="bezeichnung"></param>
    /// <returns></returns>
    public static bool BezeichnungIstOk(string bezeichnung)
    {
      return DataSourceCreator.PropertNameRegex.IsMatch(bezeichnung);
    }

    private static List<string> GetSplitted(string zeile, char? texterkennung, char trennzeichen)
    {
      // Without a quote character the line is split at every separator, including ones inside
      // quotes; with one, this split is discarded.
      var ls = zeile.Split(trennzeichen).ToList();

      if (!texterkennung.HasValue)
      {
        return ls;
      }

      return GetSplitted(zeile, texterkennung.Value, trennzeichen);
    }

    /// <summary>
    /// Liefert die ggf Texterkennung-bereinigten Werte
    /// </summary>
    /// <param name="zeile"></param>
    /// <param name="texterkennungZeichen"></param>
    /// <param name="trennzeichen"></param>
    /// <returns></returns>
    public static List<string> GetSplitted(string zeile, char texterkennungZeichen, char trennzeichen)
    {
      List<string> result = new List<string>();
      char[] chars = zeile.ToCharArray();
      int anzTexterkennung = 0;
      int textLen = 0;
      // Each input character is copied at most once, so a buffer the length of the line can hold
      // any field.
      char[] text = new char[chars.Length];

      bool wasTexterkennung = false;
      for (int chNo = 0; chNo < chars.Length; chNo++)
      {
        // A quote character opens a field when none has been counted yet. It closes the field only
        // when it is the last character or is followed by the separator; any other quote is kept
        // as text. With ';' and '"', the line "a;b";c opens at index 0, keeps the inner ';'
        // because the count is odd, closes at index 4 and splits at 5, giving a;b and c.
        bool isTexterkennung = chars[chNo] == texterkennungZeichen && (anzTexterkennung == 0 || (anzTexterkennung > 0 && (chNo == chars.Length - 1 || chars[chNo+1] == trennzeichen)));
        if (isTexterkennung)
        {
          anzTexterkennung++;
          // A line ending in two quote characters, as in x;"", means an empty last field. The
          // check after the loop would skip it because textLen is 0, so it is added here, giving x
          // and an empty string.
          if (chNo == chars.Length - 1 & wasTexterkennung)
          {
            //add last character
            string current = new string(text, 0, textLen);
            result.Add(current);
          }
        }
        else if (chars[chNo] == trennzeichen && anzTexterkennung % 2 == 0)
        {
          string current = new string(text, 0, textLen);
          result.Add(current);
          textLen = 0;
          anzTexterkennung = 0;
        }
        else
        {
          text[textLen++] = chars[chNo];
        }
        wasTexterkennung = isTexterkennung;
      }
      if (textLen > 0)
      {
        //add characters in array[] (letzte Zeile)
        string current = new string(text, 0, textLen);
        result.Add(current);
      }
      else if (chars.Length > 0 && chars[chars.Length - 1] == trennzeichen)
      {
        //last is semicolon!
        result.Add("");
      }
      return result;
    }

    /// <summary>
    /// Liefert die interne Repräsentation der Kontopostionen
    /// </summary>
    /// <param name="daten">Daten aus dem Import</param>
    /// <param name="zuordnungen">Zuordnungen der Spalten</param>
    /// <param name="ibanAuftraggeber">IBAN des Auftraggebers</param>
    /// <returns></returns>
    public static List<ImportKontoauszugViewModel> GetKontoauszugPositionen(List<object> daten, List<Spalte> zuordnungen, string ibanAuftraggeber)
    {
      List<ImportKontoauszugViewModel> result = new List<ImportKontoauszugViewModel>();

      if (daten.Count == 0)
      {
        throw new ApplicationException("Die Daten sind nicht vorhanden!");
      }

      // Only assignments with a Child source column are used; an empty data list and the lack of
      // any such assignment both stop the import with a message.
      var zuordnungenDefined = zuordnungen.FindAll(x => x.Child != null);
      if (zuordnungenDefined.Count == 0)
      {
        throw new ApplicationException("Sie haben keine Felder für die Übernahme ausgewählt!");
      }

      for (int line = 0; line < daten.Count; line++)
      {
        var positionImport = GetKontoauszugPosition(daten[line], zuordnungenDefined, line);
        positionImport.AuftraggeberIban = ibanAuftraggeber;
        result.Add(positionImport);
      }
      return result;
    }

    private static ImportKontoauszugViewModel GetKontoauszugPosition(object obj, List<Spalte> spalten, int line)
    {
      ImportKontoauszugViewModel auszug = new ImportKontoauszugViewModel();
      try
      {
        foreach (Spalte zuordnung in spalten)
        {
          CsvImportKontoauszüge.KontoauszugFelder dbFeld;
          // The target field comes from parsing Bezeichnung1 as a KontoauszugFelder name, and
          // assignments whose name does not parse are skipped without notice.
          if (!Enum.TryParse(zuordnung.Bezeichnung1, out dbFeld))
          {
            continue;
          }

          // The value is read from the row object by the source column name held in
          // Child.Bezeichnung1.
          var objValue = ObjectHelper.GetValue(obj, zuordnung.Child.Bezeichnung1);

          switch (dbFeld)
          {
            case CsvImportKontoauszüge.KontoauszugFelder.Betrag:
              {
                auszug.Betrag = Convert(objValue, 0.0);
              } break;
            case CsvImportKontoauszüge.KontoauszugFelder.Bic:
              {
                auszug.Bic = objValue.ToString();
              } break;
            case CsvImportKontoauszüge.KontoauszugFelder.Datum:
              {
                auszug.Buchungsdatum = Convert(objValue, DateTime.Today);
                // The single Datum column feeds both the booking date and the payment date.
                auszug.Zahlungsdatum = auszug.Buchungsdatum;
              } break;
            case CsvImportKontoauszüge.KontoauszugFelder.Iban:
              {
                auszug.Iban = objValue.ToString();
              } break;
            case CsvImportKontoauszüge.KontoauszugFelder.Inhaber:
              {
                auszug.Inhaber = objValue.ToString();
              } break;
            case CsvImportKontoauszüge.KontoauszugFelder.Verwendungszweck:
              {
                auszug.Verwendungszweck = objValue.ToString();
              } break;
            default:
              // Reached for any enum member without its own case, so a new KontoauszugFelder value
              // needs a case here.
              throw new ApplicationException(
                String.Format("Das Feld {0} ist nicht vorgesehen!", dbFeld));

          }
        }
        var leer = "<leer>";
        // A missing IBAN, BIC or owner is shown as <leer> instead of being left empty.
        if (String.IsNullOrEmpty(auszug.Iban))
        {
          auszug.Iban = leer;
        }
        if (String.IsNullOrEmpty(auszug.Bic))
        {
          auszug.Bic = leer;
        }
        if (String.IsNullOrEmpty(auszug.Inhaber))
        {
          auszug.Inhaber = leer;
        }
        auszug.Verwendungszweck = auszug.Verwendungszweck.SubstringMax(255);
      }
      catch (Exception ex)
      {
        // Any failure, conversion errors included, is rethrown with the 1-based row number in
        // front; only the message text of the original exception is kept.
        throw new ApplicationException(new StringBuilder().AppendFormat("Fehler in der Zeile {0}:{1}", line + 1, ex.Message).ToString());
      }
      return auszug;
    }

    private static double Convert(object val, double defaultValue)
    {
      double result;
      if (val == null)
      {
        result = defaultValue;
      }
      else if (!Double.TryParse(val.ToString(), out result))
      {
        throw new ApplicationException(String.Format("Die Zeichenfolge '{0}' wurde nicht als eine Zahl erkannt. ", val));
      }
      return result;
    }
    private static DateTime Convert(object val, DateTime defaultValue)
    {
      DateTime result;
      if (val == null)
      {
        result = defaultValue;
      }
      else if (!DateTime.TryParse(val.ToString(), out result))
      {
        throw new ApplicationException(String.Format("Die Zeichenfolge '{0}' wurde nicht als Datum erkannt. ", val));
      }
      return result;
    }

  }
}
