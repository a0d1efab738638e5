// Stand-in for the sev.DTA component's SEPA writer (sevSoft.DTA.SEPA): writes credit transfers as
// ISO 20022 pain.001.001.09 and direct debits as pain.008.001.08, and the accompanying slip as HTML.
// ErrCode holds the component's error numbers (0 = no error).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;

namespace sevSoft
{
    public partial class DTA
    {
        public class SEPA
        {
            public enum SEPACode { SEPACode_CORE, SEPACode_B2B }

            public enum SEPASeqType { SEPASeqType_FRST = 0, SEPASeqType_RCUR = 1, SEPASeqType_OOFF = 2, SEPASeqType_FNAL = 3 }

            /// <summary>2019 message versions; _COR1 marks direct debits with the local instrument COR1.</summary>
            public enum SEPAFormat { SEPAFormat_2019, SEPAFormat_2019_COR1 }

            private class Satz
            {
                public string EndToEndId, Name, Iban, Bic, Zweck, MandatId;
                public decimal Betrag;
                public DateTime MandatDatum;
            }

            private readonly List<Satz> _saetze = new List<Satz>();
            private string _datei;
            private bool _lastschrift, _initialisiert, _beendet;
            private string _initiator, _name, _iban, _bic, _pmtInfId, _glaeubigerId;
            private DateTime _datum;
            private SEPACode _code;
            private SEPASeqType _folge;

            public int ErrCode { get; private set; }
            public bool BatchBooking { get; set; } = true;
            public SEPAFormat XmlFormat { get; set; }
            public string MsgId { get; set; }

            public bool CreateFile(string datei)
            {
                ErrCode = 0;
                _saetze.Clear();
                _initialisiert = _beendet = false;
                if (string.IsNullOrWhiteSpace(datei) || !datei.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)) return Fehler(201);
                try
                {
                    File.WriteAllText(datei, "");
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
                {
                    return Fehler(200);
                }
                _datei = datei;
                return true;
            }

            /// <summary>kennzeichen "L": direct debits (name = creditor), "G": credit transfers (name = debtor).</summary>
            public bool FileInit(string kennzeichen, string initiator, string name, string iban, string bic, string pmtInfId, DateTime datum,
                string glaeubigerId = null, SEPACode code = SEPACode.SEPACode_CORE, SEPASeqType folge = SEPASeqType.SEPASeqType_RCUR)
            {
                ErrCode = 0;
                if (_datei == null) return Fehler(200);
                if (kennzeichen != "L" && kennzeichen != "G") return Fehler(202);
                _lastschrift = kennzeichen == "L";
                if (string.IsNullOrWhiteSpace(initiator)) return Fehler(205);
                if (string.IsNullOrWhiteSpace(name)) return Fehler(_lastschrift ? 207 : 206);
                if (!Pruefung.IstIban(iban)) return Fehler(203);
                if (!string.IsNullOrWhiteSpace(bic) && !Pruefung.IstBic(bic)) return Fehler(204);
                if (_lastschrift && !Pruefung.IstGlaeubigerId(glaeubigerId)) return Fehler(209);

                _initiator = initiator;
                _name = name;
                _iban = Pruefung.Bereinigt(iban);
                _bic = Pruefung.Bereinigt(bic);
                _pmtInfId = string.IsNullOrEmpty(pmtInfId) ? Guid.NewGuid().ToString("N") : pmtInfId;
                _datum = datum;
                _glaeubigerId = Pruefung.Bereinigt(glaeubigerId);
                _code = code;
                _folge = folge;
                _initialisiert = true;
                return true;
            }

            public bool FileAddRec(string endToEndId, double betrag, string name, string iban, string bic, string zweck,
                string mandatId = null, DateTime mandatDatum = default(DateTime))
            {
                ErrCode = 0;
                if (!_initialisiert) return Fehler(213);
                var summe = Math.Round((decimal)betrag, 2);
                if (summe <= 0 || summe > 999999999.99m) return Fehler(208);
                if (string.IsNullOrWhiteSpace(name)) return Fehler(_lastschrift ? 206 : 207);
                if (!Pruefung.IstIban(iban)) return Fehler(203);
                if (!string.IsNullOrWhiteSpace(bic) && !Pruefung.IstBic(bic)) return Fehler(204);
                if (_lastschrift && (string.IsNullOrWhiteSpace(mandatId) || mandatId.Length > 35 || mandatDatum == default(DateTime))) return Fehler(211);

                zweck = (zweck ?? "").Trim();
                _saetze.Add(new Satz
                {
                    EndToEndId = string.IsNullOrEmpty(endToEndId) ? "NOTPROVIDED" : endToEndId,
                    Betrag = summe,
                    Name = Kurz(name, 70),
                    Iban = Pruefung.Bereinigt(iban),
                    Bic = Pruefung.Bereinigt(bic),
                    Zweck = Kurz(zweck, 140),
                    MandatId = mandatId,
                    MandatDatum = mandatDatum
                });
                return true;
            }

            public bool FileEnd()
            {
                ErrCode = 0;
                if (!_initialisiert) return Fehler(213);
                try
                {
                    using (var w = XmlWriter.Create(_datei, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) }))
                    {
                        Schreibe(w);
                    }
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    return Fehler(212);
                }
                _beendet = true;
                return true;
            }

            public bool ExportHTML(string datei)
            {
                ErrCode = 0;
                if (!_beendet) return Fehler(214);
                var h = new StringBuilder();
                h.AppendLine("<html><head><meta charset=\"utf-8\"><title>Begleitzettel</title></head><body>");
                h.AppendLine("<h2>Begleitzettel " + (_lastschrift ? "SEPA-Lastschriften" : "SEPA-Überweisungen") + "</h2><table>");
                Zeile(h, "Datei", Path.GetFileName(_datei));
                Zeile(h, "Erstellt am", DateTime.Now.ToString("dd.MM.yyyy HH:mm"));
                Zeile(h, "Nachrichten-Id", MsgId);
                Zeile(h, _lastschrift ? "Zahlungsempfänger" : "Auftraggeber", _name);
                Zeile(h, "IBAN", _iban);
                Zeile(h, "BIC", _bic);
                if (_lastschrift) Zeile(h, "Gläubiger-Id", _glaeubigerId);
                Zeile(h, _lastschrift ? "Fälligkeitsdatum" : "Ausführungsdatum", _datum.ToString("dd.MM.yyyy"));
                Zeile(h, "Anzahl Posten", _saetze.Count.ToString());
                Zeile(h, "Summe EUR", Summe().ToString("N2", CultureInfo.GetCultureInfo("de-DE")));
                h.AppendLine("</table><table border=\"1\"><tr><th>Name</th><th>IBAN</th><th>BIC</th><th>Betrag</th><th>Verwendungszweck</th></tr>");
                foreach (var s in _saetze)
                {
                    h.AppendLine("<tr><td>" + Enc(s.Name) + "</td><td>" + Enc(s.Iban) + "</td><td>" + Enc(s.Bic) + "</td><td>"
                                 + s.Betrag.ToString("N2", CultureInfo.GetCultureInfo("de-DE")) + "</td><td>" + Enc(s.Zweck) + "</td></tr>");
                }
                h.AppendLine("</table></body></html>");
                try
                {
                    File.WriteAllText(datei, h.ToString(), Encoding.UTF8);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
                {
                    return Fehler(215);
                }
                return true;
            }

            private void Schreibe(XmlWriter w)
            {
                var ns = _lastschrift ? "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08" : "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09";
                var anzahl = _saetze.Count.ToString();
                var summe = Betrag(Summe());
                w.WriteStartDocument();
                w.WriteStartElement("Document", ns);
                w.WriteStartElement(_lastschrift ? "CstmrDrctDbtInitn" : "CstmrCdtTrfInitn");

                w.WriteStartElement("GrpHdr");
                w.WriteElementString("MsgId", string.IsNullOrEmpty(MsgId) ? _pmtInfId : MsgId);
                w.WriteElementString("CreDtTm", DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss"));
                w.WriteElementString("NbOfTxs", anzahl);
                w.WriteElementString("CtrlSum", summe);
                w.WriteStartElement("InitgPty");
                w.WriteElementString("Nm", Kurz(_initiator, 70));
                w.WriteEndElement();
                w.WriteEndElement();

                w.WriteStartElement("PmtInf");
                w.WriteElementString("PmtInfId", Kurz(_pmtInfId, 35));
                w.WriteElementString("PmtMtd", _lastschrift ? "DD" : "TRF");
                w.WriteElementString("BtchBookg", BatchBooking ? "true" : "false");
                w.WriteElementString("NbOfTxs", anzahl);
                w.WriteElementString("CtrlSum", summe);
                w.WriteStartElement("PmtTpInf");
                w.WriteStartElement("SvcLvl");
                w.WriteElementString("Cd", "SEPA");
                w.WriteEndElement();
                if (_lastschrift)
                {
                    w.WriteStartElement("LclInstrm");
                    w.WriteElementString("Cd", _code == SEPACode.SEPACode_B2B ? "B2B" : XmlFormat == SEPAFormat.SEPAFormat_2019_COR1 ? "COR1" : "CORE");
                    w.WriteEndElement();
                    w.WriteElementString("SeqTp", _folge.ToString().Substring("SEPASeqType_".Length));
                }
                w.WriteEndElement();
                if (_lastschrift)
                {
                    w.WriteElementString("ReqdColltnDt", _datum.ToString("yyyy-MM-dd"));
                }
                else
                {
                    w.WriteStartElement("ReqdExctnDt");
                    w.WriteElementString("Dt", _datum.ToString("yyyy-MM-dd"));
                    w.WriteEndElement();
                }
                var rolle = _lastschrift ? "Cdtr" : "Dbtr";
                Partei(w, rolle, _name, _iban, _bic, true);
                w.WriteElementString("ChrgBr", "SLEV");
                if (_lastschrift)
                {
                    w.WriteStartElement("CdtrSchmeId");
                    w.WriteStartElement("Id");
                    w.WriteStartElement("PrvtId");
                    w.WriteStartElement("Othr");
                    w.WriteElementString("Id", _glaeubigerId);
                    w.WriteStartElement("SchmeNm");
                    w.WriteElementString("Prtry", "SEPA");
                    w.WriteEndElement();
                    w.WriteEndElement();
                    w.WriteEndElement();
                    w.WriteEndElement();
                    w.WriteEndElement();
                }

                foreach (var s in _saetze)
                {
                    w.WriteStartElement(_lastschrift ? "DrctDbtTxInf" : "CdtTrfTxInf");
                    w.WriteStartElement("PmtId");
                    w.WriteElementString("EndToEndId", Kurz(s.EndToEndId, 35));
                    w.WriteEndElement();
                    if (_lastschrift)
                    {
                        Betrag(w, "InstdAmt", s.Betrag);
                        w.WriteStartElement("DrctDbtTx");
                        w.WriteStartElement("MndtRltdInf");
                        w.WriteElementString("MndtId", s.MandatId);
                        w.WriteElementString("DtOfSgntr", s.MandatDatum.ToString("yyyy-MM-dd"));
                        w.WriteEndElement();
                        w.WriteEndElement();
                        Partei(w, "Dbtr", s.Name, s.Iban, s.Bic, false);
                    }
                    else
                    {
                        w.WriteStartElement("Amt");
                        Betrag(w, "InstdAmt", s.Betrag);
                        w.WriteEndElement();
                        Partei(w, "Cdtr", s.Name, s.Iban, s.Bic, false);
                    }
                    if (s.Zweck.Length > 0)
                    {
                        w.WriteStartElement("RmtInf");
                        w.WriteElementString("Ustrd", s.Zweck);
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }

                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndElement();
            }

            /// <summary>
            /// One party: name, account and agent (BIC, or "NOTPROVIDED" where an agent is required).
            /// In the payment block the agent follows the account, in a transaction it comes first.
            /// </summary>
            private static void Partei(XmlWriter w, string rolle, string name, string iban, string bic, bool imAuftrag)
            {
                if (!imAuftrag) Agent(w, rolle, bic, rolle == "Dbtr");
                w.WriteStartElement(rolle);
                w.WriteElementString("Nm", Kurz(name, 70));
                w.WriteEndElement();
                w.WriteStartElement(rolle + "Acct");
                w.WriteStartElement("Id");
                w.WriteElementString("IBAN", iban);
                w.WriteEndElement();
                w.WriteEndElement();
                if (imAuftrag) Agent(w, rolle, bic, true);
            }

            private static void Agent(XmlWriter w, string rolle, string bic, bool pflicht)
            {
                if (bic.Length == 0 && !pflicht) return;
                w.WriteStartElement(rolle + "Agt");
                w.WriteStartElement("FinInstnId");
                if (bic.Length > 0)
                {
                    w.WriteElementString("BICFI", bic);
                }
                else
                {
                    w.WriteStartElement("Othr");
                    w.WriteElementString("Id", "NOTPROVIDED");
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                w.WriteEndElement();
            }

            private static void Betrag(XmlWriter w, string element, decimal betrag)
            {
                w.WriteStartElement(element);
                w.WriteAttributeString("Ccy", "EUR");
                w.WriteString(Betrag(betrag));
                w.WriteEndElement();
            }

            private static string Betrag(decimal betrag) => betrag.ToString("0.00", CultureInfo.InvariantCulture);

            private decimal Summe() => _saetze.Sum(s => s.Betrag);

            private static string Kurz(string s, int max) => s == null ? "" : s.Length > max ? s.Substring(0, max) : s;

            private static string Enc(string s) => WebUtility.HtmlEncode(s ?? "");

            private static void Zeile(StringBuilder h, string name, string wert)
            {
                h.AppendLine("<tr><td>" + Enc(name) + "</td><td>" + Enc(wert) + "</td></tr>");
            }

            private bool Fehler(int code)
            {
                ErrCode = code;
                return false;
            }
        }
    }
}
