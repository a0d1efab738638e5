// Stand-in for the banking component's account statement (DDBAC.Net.Swift.BACSwiftStatement):
// reads SWIFT MT940 statements with the German field 86 layout, and ISO 20022 camt.052/053/054
// XML statements. Several statements in one text or file are read as one: first opening balance,
// last closing balance, all lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace DDBAC.Net.Swift
{
    public class BACSwiftStatementLine
    {
        public DateTime EntryDate { get; set; }
        public DateTime ValidityDate { get; set; }
        /// <summary>Signed: debits are negative.</summary>
        public decimal Amount { get; set; }
        /// <summary>German business transaction code (GVC).</summary>
        public int BusinessTransactionCode { get; set; }
        public string BusinessTransactionText { get; set; }
        public string Purpose { get; set; }
        /// <summary>The SEPA remittance text (after "SVWZ+"); a purpose without SEPA keys is taken whole.</summary>
        public string SepaPurpose { get; set; }
        public string Name { get; set; }
        public string IBAN { get; set; }
        public string BIC { get; set; }
        public string AccountNumber { get; set; }
        public string BankCode { get; set; }
    }

    public class BACSwiftStatementLines : List<BACSwiftStatementLine>
    {
    }

    public class BACSwiftStatement
    {
        private static readonly string[] SepaSchluessel = { "EREF+", "KREF+", "MREF+", "CRED+", "DEBT+", "COAM+", "OAMT+", "SVWZ+", "ABWA+", "ABWE+", "IBAN+", "BIC+" };

        private bool _hatEroeffnung;
        private decimal? _verfuegbar;

        /// <summary>Account of the statement as "bank code/account" (MT940 field 25; camt: "BIC/IBAN").</summary>
        public string AccountIdentificationCode { get; set; }
        public DateTime OpeningBalanceDate { get; set; }
        public decimal OpeningBalanceAmount { get; set; }
        public DateTime ClosingBalanceDate { get; set; }
        public decimal ClosingBalanceAmount { get; set; }

        /// <summary>Field 64 or camt CLAV; without one, the closing balance.</summary>
        public decimal ClosingAvailableBalanceAmount
        {
            get => _verfuegbar ?? ClosingBalanceAmount;
            set => _verfuegbar = value;
        }

        public BACSwiftStatementLines StatementLines { get; } = new BACSwiftStatementLines();

        /// <summary>Reads an MT940 text from the stream; closeStream closes the stream afterwards.</summary>
        public void Parse(Stream stream, bool closeStream)
        {
            var reader = new StreamReader(stream, Encoding.UTF8, true);
            var text = reader.ReadToEnd();
            if (closeStream) reader.Dispose();
            ParseMt940(text);
        }

        /// <summary>Reads a statement file: XML (camt) or MT940 text (UTF-8, else Latin-1).</summary>
        public void Load(string path)
        {
            var bytes = File.ReadAllBytes(path);
            string text;
            try
            {
                text = new UTF8Encoding(false, true).GetString(bytes).TrimStart('\uFEFF');
            }
            catch (DecoderFallbackException)
            {
                text = Encoding.GetEncoding(1252).GetString(bytes);
            }

            if (text.TrimStart().StartsWith("<")) ParseCamt(XDocument.Parse(text));
            else ParseMt940(text);
        }

        private void ParseMt940(string text)
        {
            // fields: a line starting ":tag:" begins one, the lines after it continue it
            var felder = new List<KeyValuePair<string, string>>();
            foreach (var zeile in text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
            {
                var m = Regex.Match(zeile, @"^:(\d{2}[A-Z]?):(.*)$");
                if (m.Success) felder.Add(new KeyValuePair<string, string>(m.Groups[1].Value, m.Groups[2].Value));
                else if (felder.Count > 0 && zeile != "-" && !zeile.StartsWith("-}"))
                    felder[felder.Count - 1] = new KeyValuePair<string, string>(felder[felder.Count - 1].Key, felder[felder.Count - 1].Value + "\n" + zeile);
            }

            BACSwiftStatementLine letzte = null;
            foreach (var feld in felder)
            {
                var wert = feld.Value.Trim();
                switch (feld.Key)
                {
                    case "25":
                        AccountIdentificationCode = wert;
                        break;
                    case "60F":
                    case "60M":
                        if (!_hatEroeffnung && Saldo(wert, out var d60, out var b60))
                        {
                            OpeningBalanceDate = d60;
                            OpeningBalanceAmount = b60;
                            _hatEroeffnung = true;
                        }
                        break;
                    case "62F":
                    case "62M":
                        if (Saldo(wert, out var d62, out var b62))
                        {
                            ClosingBalanceDate = d62;
                            ClosingBalanceAmount = b62;
                        }
                        break;
                    case "64":
                        if (Saldo(wert, out _, out var b64)) _verfuegbar = b64;
                        break;
                    case "61":
                        letzte = Umsatz(wert);
                        if (letzte != null) StatementLines.Add(letzte);
                        break;
                    case "86":
                        if (letzte != null) Details(letzte, feld.Value.Replace("\n", ""));
                        letzte = null;
                        break;
                }
            }
        }

        /// <summary>Balance "C230131EUR1234,56".</summary>
        private static bool Saldo(string wert, out DateTime datum, out decimal betrag)
        {
            datum = default(DateTime);
            betrag = 0;
            var m = Regex.Match(wert, @"^([CD])(\d{6})[A-Z]{3}([\d,]+)");
            if (!m.Success) return false;
            datum = Datum(m.Groups[2].Value);
            betrag = Betrag(m.Groups[3].Value) * (m.Groups[1].Value == "D" ? -1 : 1);
            return true;
        }

        /// <summary>Field 61: value date, [entry date MMDD], C/D/RC/RD, [funds code], amount, ...</summary>
        private static BACSwiftStatementLine Umsatz(string wert)
        {
            var m = Regex.Match(wert, @"^(\d{6})(\d{4})?(RC|RD|C|D)[A-Z]?([\d,]+)");
            if (!m.Success) return null;
            var valuta = Datum(m.Groups[1].Value);
            var buchung = valuta;
            if (m.Groups[2].Success)
            {
                int monat = int.Parse(m.Groups[2].Value.Substring(0, 2)), tag = int.Parse(m.Groups[2].Value.Substring(2, 2));
                var jahr = valuta.Year + (monat == 12 && valuta.Month == 1 ? -1 : monat == 1 && valuta.Month == 12 ? 1 : 0);
                buchung = new DateTime(jahr, monat, tag);
            }
            var soll = m.Groups[3].Value == "D" || m.Groups[3].Value == "RC";
            return new BACSwiftStatementLine
            {
                ValidityDate = valuta,
                EntryDate = buchung,
                Amount = Betrag(m.Groups[4].Value) * (soll ? -1 : 1)
            };
        }

        /// <summary>Field 86: GVC, then ?00 text, ?20-?29/?60-?63 purpose, ?30 bank, ?31 account, ?32/?33 name.</summary>
        private static void Details(BACSwiftStatementLine zeile, string wert)
        {
            if (wert.Length >= 3 && int.TryParse(wert.Substring(0, 3), out var gvc)) zeile.BusinessTransactionCode = gvc;
            var teile = Regex.Split(wert.Length > 3 && wert[3] == '?' ? wert.Substring(3) : "", @"\?(\d{2})");
            if (teile.Length < 2)
            {
                zeile.Purpose = zeile.BusinessTransactionCode != 0 ? wert.Substring(3) : wert;
                zeile.SepaPurpose = SepaText(zeile.Purpose);
                return;
            }

            var zweck = new List<string>();
            string name = "";
            for (var i = 1; i + 1 < teile.Length; i += 2)
            {
                var nr = int.Parse(teile[i]);
                var t = teile[i + 1];
                if (nr == 0) zeile.BusinessTransactionText = t;
                else if (nr >= 20 && nr <= 29 || nr >= 60 && nr <= 63) zweck.Add(t);
                else if (nr == 30) { if (Regex.IsMatch(t, "^[A-Za-z]")) zeile.BIC = t.Trim(); else zeile.BankCode = t.Trim(); }
                else if (nr == 31) { if (Regex.IsMatch(t, "^[A-Za-z]")) zeile.IBAN = t.Trim(); else zeile.AccountNumber = t.Trim(); }
                else if (nr == 32 || nr == 33) name += t;
            }
            zeile.Name = name.Trim();
            // SEPA fields run on over the 27-character lines; other purposes are lines of their own
            var verbunden = string.Concat(zweck);
            zeile.Purpose = SepaSchluessel.Any(verbunden.Contains) ? verbunden : string.Join(" ", zweck.Select(z => z.Trim()));
            zeile.SepaPurpose = SepaText(zeile.Purpose);
        }

        private static string SepaText(string zweck)
        {
            if (!SepaSchluessel.Any(zweck.Contains)) return zweck.Trim();
            var start = zweck.IndexOf("SVWZ+", StringComparison.Ordinal);
            if (start < 0) return "";
            start += 5;
            var ende = SepaSchluessel.Select(s => zweck.IndexOf(s, start, StringComparison.Ordinal)).Where(i => i >= 0).DefaultIfEmpty(zweck.Length).Min();
            return zweck.Substring(start, ende - start).Trim();
        }

        private static DateTime Datum(string jjmmtt)
        {
            return DateTime.ParseExact(jjmmtt, "yyMMdd", CultureInfo.InvariantCulture);
        }

        private static decimal Betrag(string s)
        {
            return decimal.Parse(s.Replace(',', '.').TrimEnd('.'), CultureInfo.InvariantCulture);
        }

        private void ParseCamt(XDocument doc)
        {
            foreach (var st in doc.Descendants().Where(e => e.Name.LocalName == "Stmt" || e.Name.LocalName == "Rpt" || e.Name.LocalName == "Ntfctn"))
            {
                if (AccountIdentificationCode == null)
                {
                    var konto = Kind(st, "Acct");
                    AccountIdentificationCode = Text(konto, "Svcr", "FinInstnId", "BICFI") + Text(konto, "Svcr", "FinInstnId", "BIC") + "/" + Text(konto, "Id", "IBAN");
                }

                foreach (var bal in Kinder(st, "Bal"))
                {
                    var art = Text(bal, "Tp", "CdOrPrtry", "Cd");
                    var betrag = CamtBetrag(bal);
                    var datum = CamtDatum(Kind(bal, "Dt"));
                    if ((art == "PRCD" || art == "OPBD") && !_hatEroeffnung)
                    {
                        OpeningBalanceAmount = betrag;
                        OpeningBalanceDate = datum;
                        _hatEroeffnung = true;
                    }
                    else if (art == "CLBD")
                    {
                        ClosingBalanceAmount = betrag;
                        ClosingBalanceDate = datum;
                    }
                    else if (art == "CLAV")
                    {
                        _verfuegbar = betrag;
                    }
                }

                foreach (var ntry in Kinder(st, "Ntry"))
                {
                    var status = Kind(ntry, "Sts")?.Value.Trim();
                    if (status == "PDNG" || status == "INFO") continue;
                    var zeile = new BACSwiftStatementLine
                    {
                        Amount = CamtBetrag(ntry),
                        EntryDate = CamtDatum(Kind(ntry, "BookgDt")),
                        BusinessTransactionText = Text(ntry, "AddtlNtryInf")
                    };
                    var valuta = Kind(ntry, "ValDt");
                    zeile.ValidityDate = valuta != null ? CamtDatum(valuta) : zeile.EntryDate;
                    var code = Text(ntry, "BkTxCd", "Prtry", "Cd").Split('+');
                    if (code.Length > 1 && int.TryParse(code[1], out var gvc)) zeile.BusinessTransactionCode = gvc;

                    var tx = Kind(ntry, "NtryDtls", "TxDtls");
                    var partei = Text(ntry, "CdtDbtInd") == "CRDT" ? "Dbtr" : "Cdtr";
                    zeile.Name = Text(tx, "RltdPties", partei, "Nm") + Text(tx, "RltdPties", partei, "Pty", "Nm");
                    zeile.IBAN = Text(tx, "RltdPties", partei + "Acct", "Id", "IBAN");
                    zeile.AccountNumber = Text(tx, "RltdPties", partei + "Acct", "Id", "Othr", "Id");
                    zeile.BIC = Text(tx, "RltdAgts", partei + "Agt", "FinInstnId", "BICFI") + Text(tx, "RltdAgts", partei + "Agt", "FinInstnId", "BIC");
                    zeile.BankCode = Text(tx, "RltdAgts", partei + "Agt", "FinInstnId", "ClrSysMmbId", "MmbId");
                    zeile.Purpose = string.Join(" ", Kinder(Kind(ntry, "NtryDtls"), "TxDtls").SelectMany(t => Kinder(Kind(t, "RmtInf"), "Ustrd")).Select(u => u.Value.Trim()));
                    zeile.SepaPurpose = zeile.Purpose;
                    StatementLines.Add(zeile);
                }
            }
        }

        private static IEnumerable<XElement> Kinder(XElement e, string name)
        {
            return e == null ? Enumerable.Empty<XElement>() : e.Elements().Where(k => k.Name.LocalName == name);
        }

        private static XElement Kind(XElement e, params string[] pfad)
        {
            foreach (var name in pfad)
            {
                e = Kinder(e, name).FirstOrDefault();
            }
            return e;
        }

        private static string Text(XElement e, params string[] pfad)
        {
            return Kind(e, pfad)?.Value.Trim() ?? "";
        }

        private static decimal CamtBetrag(XElement e)
        {
            var betrag = decimal.Parse(Text(e, "Amt"), CultureInfo.InvariantCulture);
            return Text(e, "CdtDbtInd") == "DBIT" ? -betrag : betrag;
        }

        /// <summary>Date of an element holding Dt or DtTm.</summary>
        private static DateTime CamtDatum(XElement e)
        {
            var s = Text(e, "Dt");
            if (s.Length == 0) s = Text(e, "DtTm");
            return s.Length < 10 ? default(DateTime) : DateTime.ParseExact(s.Substring(0, 10), "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }
}
