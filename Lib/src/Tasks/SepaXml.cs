/*
 * Writes SEPA direct-debit or credit-transfer XML files for one bank account through the sevSoft
 * DTA library, optionally with an HTML report. Both public methods lead into CreateXml. It calls
 * the library in the order CreateFile, FileInit, FileAddRec per position, FileEnd and ExportHTML,
 * all on the one shared SEPA object. Each failing step appends a block to a text buffer and
 * describes the library's ErrCode using the German texts in _errors. A non-empty buffer is written
 * to a _LOG.txt file and makes the result false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Lib.Annotations;
using Lib.Enums;
using Lib.Extensions;
using Lib.Model;
using Lib.ViewModels.frmPayments;
using sevSoft;
using SEPA = sevSoft.DTA.SEPA;

namespace Lib.Tasks
{
  public class SepaXml
  {
    /// <summary>
    /// One instance serves every file this object creates; the error helpers read its ErrCode right
    /// after the failing call.
    /// </summary>
    [NotNull]
    private readonly SEPA _sepa;
    [NotNull]
    private readonly Dictionary<int, string> _errors;

    public SepaXml()
    {
      new DTA("SEV_DTA_SERIAL_PLACEHOLDER");

      _sepa = new SEPA();
      _errors = new Dictionary<int, string>
      {
        {0, "Kein Fehler. Prüfung / DTA-Erstellung war erfolgreich."},
        {1, "Testzeitraum der Demoversion ist abgelaufen."},
        {2, "Bankleitzahl enthält nicht die benötigten Anzahl Ziffern."},
        {
          3, "Die Bankleitzahl wurde nicht im internen Bankleitzahlverzeichnis gefunden."
        },
        {4, "Die Kontonummer ist lt. dem Prüfziffernberechnungsverfahren ungültig."},
        {
          5,
          "Die Kontonummer kann nicht geprüft werden, da die Bank kein offizielles Prüfverfahren einsetzt."
        },
        {
          6,
          "Die ersten Stellen der Kreditkarten-Nummer passen nicht zum angegebenen Karten-Typ."
        },
        {
          7,
          "Die Anzahl der Stellen der Kreditkarten-Nummer ist nicht korrekt."
        },
        {8, "Die Kreditkarten-Nummer ist ungültig."},
        {9, "Der angegebene Kreditkarten-Typ wird nicht unterstützt."},
        {
          10,
          "Die aufgerufene Funktion steht nur in der Pro-Version von sev.DTA zur Verfügung."
        },
        {
          100,
          "Die DTAUS-Datei konnte nicht erstellt werden. Evtl. fehlen Zugriffsrechte oder das Laufwerk / der Ordner existiert nicht."
        },
        {101, "Es wurde kein gültiger DTAUS-Dateiname angegeben."},
        {
          102,
          "Es wurde ein ungültiges Kennzeichen beim Aufruf der CreateFile-Methode angegeben."
        },
        {103, "Der Name des Auftraggebers / Zahlungsempfängers ist ungültig."},
        {
          104,
          "Die Daten konnte nicht in die DTAUS-Datei geschrieben werden."
        },
        {105, "Die FileInit-Methode wurde noch nicht aufgerufen."},
        {
          106,
          "Beim Aufruf der FileAddRec-Methode wurde kein gültiger Betrag angegeben."
        },
        {107, "Die FileEnd-methode wurde noch nicht aufgerufen."},
        {
          108,
          "Die HTML-Datei für den Datenträgeraustausch-Begleitzettel konnte nicht erstellt werden."
        },
        {
          200,
          "Die SEPA-Datei konnte nicht erstellt werden. Evtl. fehlen Zugriffsrechte oder das Laufwerk / der Ordner existiert nicht."
        },
        {201, "Es wurde kein gültiger xml-Dateiname angegeben."},
        {
          202,
          "Es wurde ein ungültiges Kennzeichen beim Aufruf der CreateFile-Methode angegeben."
        },
        {203, "Es wurde eine ungültige IBAN-Kontonummer angegeben."},
        {204, "Es wurde eine ungültige BIC angegeben."},
        {
          205,
          "Es wurde kein gültiger Name für den Initiator (Auftraggeber / Zahlungsanweisender) angegeben."
        },
        {
          206,
          "Es wurde kein gültiger Name für den Debitor angegeben."
        },
        {
          207,
          "Es wurde kein gültiger Name für den Kreditor angegeben."
        },
        {
          208,
          "Beim Aufruf der FileAddRec-Methode wurde kein gültiger Betrag angegeben."
        },
        {
          209,
          "Beim Erstellen von Lastschriften wurde keine gültige Gläubiger-Id angegeben."
        },
        {210, "Es wurde kein gültiger Verwendungszweck angegeben."},
        {
          211,
          "Beim Erstellen von Lastschriften wurde keine gültige Mandats-Id angegeben."
        },
        {
          212,
          "Die Daten konnte nicht in die xml-Datei geschrieben werden."
        },
        {213, "Die FileInit-Methode wurde noch nicht aufgerufen."},
        {214, "Die FileEnd-methode wurde noch nicht aufgerufen."},
        {
          215,
          "Die HTML-Datei für den Datenträgeraustausch-Begleitzettel konnte nicht erstellt werden."
        },
        {
          216,
          "Die Prüfziffer der IBAN-Kontonummer konnte nicht berechnet werden."
        },
        {
          217,
          "Die IBAN-Kontonummer sollte manuell überprüft werden, da die Kontonummer selbst aufgrund fehlender Angabe der Untergruppe nicht eindeutig bestimmbar ist."
        }
      };
    }

    /// <summary>
    /// Lastschriften XML-Datei erstellen
    /// </summary>
    /// <returns>OK=true</returns>
    public bool CreateLastschriftenXml(string dateiAblageOrt, [NotNull] Bankkonto bankkonto, DateTime ausfuehrungsDatum, int lastschriftfolge,
      [NotNull] List<TransferInfo> positionen, bool createReport, bool batchBooking)
    {
      // Wraps CreateXml in logged entry and exit lines and indents any log output written in
      // between.
      Logger.Log($"SepaXml.CreateLastschriftenXml(datei='{dateiAblageOrt}')");
      Logger.IndentLevel++;
      bool result = CreateXml(dateiAblageOrt, true, bankkonto, ausfuehrungsDatum, lastschriftfolge, positionen,
        createReport, batchBooking);
      Logger.IndentLevel--;
      Logger.Log($"SepaXml.CreateLastschriftenXml()-finisch");
      return result;
    }

    /// <summary>
    /// Überweisungen XML-Datei erstellen
    /// </summary>
    /// <returns>OK=true</returns>
    public bool CreateUeberweisungenXml(string dateiAblageOrt, [NotNull] Bankkonto bankkonto,
      DateTime ausfuehrungsDatum,
      [NotNull] List<TransferInfo> positionen, bool createReport)
    {
      // Transfers have no sequence type, so 0 is passed for lastschriftfolge, and batch booking is
      // requested for every transfer file.
      return CreateXml(dateiAblageOrt, false, bankkonto, ausfuehrungsDatum, 0, positionen, createReport, true);
    }

    /// <summary>
    /// XML-Datei erstellen (Lastschrift oder Überweisung)
    /// </summary>
    /// <returns>OK=true</returns>
    private bool CreateXml(string dateiAblageOrt, bool istLastschrift, [NotNull] Bankkonto konto,
      DateTime ausfuehrungsDatum, int lastschriftfolge,
      [NotNull] List<TransferInfo> positionen, bool createReport, bool batchBooking)
    {
      Logger.Log("SepaXml.CreateXml()");
      Logger.IndentLevel++;
      // Cast directly to the library's sequence enum, so the caller's int must follow that enum's
      // numbering.
      var folge = (SEPA.SEPASeqType)lastschriftfolge;

      var csbez = istLastschrift ? "LASTSCHRIFT" : "GUTSCHRIFT";
      
      // The folder becomes a path prefix built from the type, the IBAN and the execution date. For
      // a direct debit this gives <folder>\LASTSCHRIFTEN_IBAN_<IBAN>_fuer_den_<date>, and the log
      // file reuses this prefix.
      dateiAblageOrt = $"{dateiAblageOrt}\\{csbez}EN_IBAN_{konto.Iban}_fuer_den_{ausfuehrungsDatum.ToShortDatum()}";
      // Direct debits also append the scheme and sequence as formatted by their enums, giving
      // <prefix>_SEPACode_CORE_<folge>; the XML and HTML files share this base name.
      string fName = istLastschrift
        ? string.Format("{0}_{1}_{2}", dateiAblageOrt, SEPA.SEPACode.SEPACode_CORE, folge)
        : dateiAblageOrt;
      string pfadXML = fName + ".xml";
      string pfadHTM = fName + ".htm";

      var errors = new StringBuilder();


      // The properties below are set whether or not CreateFile succeeded; ok is tested only
      // afterwards.
      bool ok = _sepa.CreateFile(pfadXML);
      _sepa.BatchBooking = batchBooking;
      // SepacoreTyp 0 selects the plain 2019 format; any other value selects the COR1 variant.
      _sepa.XmlFormat = (int)konto.SepacoreTyp == 0 ? SEPA.SEPAFormat.SEPAFormat_2019 : SEPA.SEPAFormat.SEPAFormat_2019_COR1;
      // A GUID string has 36 characters, and the first 35 are kept as the message id.
      _sepa.MsgId = Guid.NewGuid().ToString().Substring(0, 35);
      // The first else below belongs to the FileInit check and the last one to this check. Each
      // failure therefore records only the step that failed and skips the later steps.
      if (ok)
        if (FileInit(istLastschrift, konto, ausfuehrungsDatum, folge))
        {
          // Null positions are skipped. A rejected position is logged and the loop continues, so
          // one run reports every bad record and still reaches FileEnd.
          foreach (TransferInfo info in positionen.Where(x => x != null))
          {
            bool fileAddRes;
            // Direct debits also pass the recipient's mandate number and the date the mandate was
            // signed.
            if (istLastschrift)
              fileAddRes = _sepa.FileAddRec(string.Empty, info.Betrag,
                info.Empfaenger.Name, info.Empfaenger.Iban,
                info.Empfaenger.Bic, info.Verwendungszweck,
                info.Empfaenger.MandatNr,
                info.Empfaenger.MandatUnterschriebenAm);
            else
              fileAddRes = _sepa.FileAddRec(string.Empty, info.Betrag,
                info.Empfaenger.Name, info.Empfaenger.Iban,
                info.Empfaenger.Bic, info.Verwendungszweck);

            if (!fileAddRes)
            {
              AddRecordError(errors, info.Empfaenger.Name, info.Verwendungszweck);
            }
          }

          if (_sepa.FileEnd())
          {
            // The report is only attempted after FileEnd succeeded, and a failed report still
            // counts as an error for the result.
            if (createReport)
            {
              var htm = _sepa.ExportHTML(pfadHTM);
              if (!htm)
              {
                AddReportError(errors);
              }
            }
          }
          else
          {
            AddEndFileError(errors);
          }
        }
        else
        {
          AddInitFileError(errors);
        }
      else
      {
        AddCreateFileError(errors);
      }

      // Success means no error block was written. The log file is created only on failure, next to
      // the output, with the suffix _LOG.txt.
      string filter = errors.ToString();
      bool result = filter.Length == 0;
      if (!result)
        File.WriteAllText(dateiAblageOrt + "_LOG.txt", filter);
      Logger.IndentLevel--;
      Logger.Log("SepaXml.CreateXml()-finisch");
      return result;
    }

    /// <summary>
    /// Each error helper writes one framed block with a heading for the failed step and the text
    /// for the library's current ErrCode. Two blank lines follow, so successive blocks stay apart.
    /// </summary>
    private void AddCreateFileError([NotNull]StringBuilder errors)
    {
      errors.AppendLine("================================================================");
      errors.AppendLine("Fehler beim Erstellen der Datei:");
      string err = _errors[(int)_sepa.ErrCode];
      errors.AppendLine("Fehlercode: " + err);
      errors.AppendLine("================================================================");
      errors.AppendLine();
      errors.AppendLine();
    }

    private void AddInitFileError([NotNull]StringBuilder errors)
    {
      errors.AppendLine("================================================================");
      errors.AppendLine("Fehler beim Initialisieren der Datei:");
      string err = _errors[(int)_sepa.ErrCode];
      errors.AppendLine("Fehlercode: " + err);
      errors.AppendLine("================================================================");
      errors.AppendLine();
      errors.AppendLine();
    }

    private void AddEndFileError([NotNull]StringBuilder errors)
    {
      errors.AppendLine("================================================================");
      errors.AppendLine("Fehler beim Abschließen der Datei:");
      string err = _errors[(int)_sepa.ErrCode];
      errors.AppendLine("Fehlercode: " + err);
      errors.AppendLine("================================================================");
      errors.AppendLine();
      errors.AppendLine();
    }

    /// <summary>
    /// Also names the position's recipient and purpose, so the rejected record can be found.
    /// </summary>
    private void AddRecordError([NotNull]StringBuilder errors, string posName, string posVerwZweck)
    {
      errors.AppendLine("================================================================");
      errors.AppendLine("Fehler beim anfügen eines Datensatzes:");
      errors.AppendLine("Name: " + posName);
      errors.AppendLine("Verwendungszweck: " + posVerwZweck);
      string err = _errors[(int)_sepa.ErrCode];
      errors.AppendLine("Fehlercode: " + err);
      errors.AppendLine("================================================================");
      errors.AppendLine();
      errors.AppendLine();
    }

    private void AddReportError([NotNull]StringBuilder errors)
    {
      errors.AppendLine("================================================================");
      errors.AppendLine("Fehler beim Erstellen des Reports:");
      string err = _errors[(int)_sepa.ErrCode];
      errors.AppendLine("Fehlercode: " + err);
      errors.AppendLine("================================================================");
      errors.AppendLine();
      errors.AppendLine();
    }

    /// <summary>
    /// Starts the file with the account holder as initiator. Direct debits use 'L' with the
    /// creditor id, the CORE scheme and the sequence; transfers use 'G' without them.
    /// </summary>
    private bool FileInit(bool istLastschrift, [NotNull]Bankkonto konto, DateTime ausfuehrungsDatum, SEPA.SEPASeqType folge)
    {
      // A separate message id from the one set on MsgId in CreateXml, cut to 35 characters the
      // same way.
      string msgId = Guid.NewGuid().ToString().Substring(0, 35);
      bool ok;
      if (istLastschrift)
      {
        ok = _sepa.FileInit("L", konto.Kontoinhaber, konto.Kontoinhaber, konto.Iban, konto.BicBerechnet,
          msgId,
          ausfuehrungsDatum, konto.GläubigerId, SEPA.SEPACode.SEPACode_CORE, folge);
      }
      else
      {
        ok = _sepa.FileInit("G", konto.Kontoinhaber, konto.Kontoinhaber, konto.Iban, konto.BicBerechnet,
          msgId, ausfuehrungsDatum);
      }
      return ok;
    }
  }
}
