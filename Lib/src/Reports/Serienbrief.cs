/*
 * Prepares a Word mail merge for a report: it writes the recipients to a quoted,
 * semicolon-separated text file, finds or creates the merge document for the report, and hands
 * both paths to WordAutomationLate. CreateSerienbrief and DesignSerienbrief differ only in the
 * design flag they pass on. The data file is written before the document path is checked, so a
 * missing document still leaves a fresh data file behind. GetDateiPfad also sets
 * _eigenerSerienbrief as a side effect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Lib.Annotations;
using Lib.Reports.Textvorlagen;

namespace Lib.Reports
{
    public class Serienbrief
    {
        [NotNull]
        private readonly Model.Report _rep;
        /// <summary>
        /// Set only by GetDateiPfad; true when the report belongs to the group of user-defined
        /// letters.
        /// </summary>
        private bool _eigenerSerienbrief;

        private readonly string _apppath;

        public Serienbrief([NotNull] Model.Report report, [NotNull] string appPath)
        {
            Logger.Log("BlSerienbrief(...)");
            _rep = report;
            _apppath = appPath;
            // Guarantees the trailing backslash that the later paths, built by plain string
            // concatenation, rely on.
            if (!_apppath.EndsWith(@"\"))
                _apppath += @"\";
        }

        //Datendatei aus Kopie der Vorlagedatei erstellen
        public void CreateSerienbriefDateiAusVorlage([NotNull] string dateiname)
        {
            Logger.Log("BlSerienbrief.CreateSerienbriefDateiAusVorlage(" + dateiname + ")");
            // An existing file is left untouched. Otherwise the template sits beside the target
            // and takes its last three characters as the extension: "...\Reporting\Brief.doc" is
            // copied from "...\Reporting\_Vorlage.doc".
            if (File.Exists(dateiname)) return;

            var verzeichnis = Path.GetDirectoryName(dateiname);
            var extension = dateiname.Substring(dateiname.Length - 3, 3);
            File.Copy(verzeichnis + "\\_Vorlage." + extension, dateiname, true);
        }

        public static bool CreateAllgemeinenText(string vorlage)
        {
            Logger.Log("BlSerienbrief.CreateAllgemeinenText(" + vorlage + ")");
            // The extension follows the configuration: .doc when UseWord is set, otherwise .rtf,
            // in the Vorlagen folder under the application path.
            string path =
                Path.Combine(
                    Global.ApplicationPath,
                    "Vorlagen",
                    vorlage + (Global.Konfig.UseWord ? ".doc" : ".rtf"));
            // Throws when the template is missing; the method never returns false.
            if (!File.Exists(path))
                throw new ApplicationException("Die Datei '" + path +
                                               "' konnte nicht gefunden werden. Wurde sie verschoben, umbenannt oder gelöscht?");
            WordAutomationLate.ÖffneKopie(path);

            return true;
        }

        public bool CreateSerienbrief([NotNull] List<Master> list)
        {
            Logger.Log("BlSerienbrief.CreateSerienbrief(list)");
            return CreateSerienbrief(list, false);
        }

        public bool DesignSerienbrief([NotNull] List<Master> list)
        {
            Logger.Log("BlSerienbrief.DesignSerienbrief(list");
            return CreateSerienbrief(list, true);
        }

        [NotNull]
        private string GetDateiPfad()
        {
            // For the group "Eigene Serienbriefe" the document is Reporting\<FileName>.doc under
            // the app path, created from the template when absent; every other report uses
            // Word\<FileName>.doc, which is never created here.
            var path = "";
            _eigenerSerienbrief = _rep.Reportgruppe == "Eigene Serienbriefe";
            if (_eigenerSerienbrief)
            {
                path = _apppath + @"Reporting\" + _rep.FileName + ".doc";
                CreateSerienbriefDateiAusVorlage(path);
            }
            if (path == "")
                path = _apppath + "Word\\" + _rep.FileName + ".doc";
            return path;
        }

        private bool CreateSerienbrief([NotNull] List<Master> list, bool design)
        {
            Logger.Log($"BlSerienbrief.CreateSerienbrief(list, design={design})");
            // The merge data always goes to the same SBrief.doc under the application path,
            // replacing any earlier one.
            string wordPath = Path.Combine(Global.ApplicationPath, "SBrief.doc");
            CreateSource(list, wordPath);
            var path = GetDateiPfad();
            if (!File.Exists(path))
                throw new ApplicationException("Die Datei '" + path +
                                               "' konnte nicht gefunden werden. Wurde sie verschoben, umbenannt oder gelöscht?");
            WordAutomationLate.CreateSerienbrief(wordPath, path, design);
            return true;
        }

        [NotNull]
        private string GetWordString([NotNull] List<Master> list)
        {
            var sb = new StringBuilder();
            // 44 quoted column names joined by semicolons, so the header holds 43 semicolons; each
            // data row must keep the same order and count.
            var header = string.Format(
                "{0}Miteigentumsanteile{0};" +
                "{0}AnredeReport{0};" +
                "{0}BriefanredeReport{0};" +
                "{0}Firma{0};" +
                "{0}Vorname{0};" +
                "{0}Name{0};" +
                "{0}Strasse1{0};" +
                "{0}PLZ1{0};" +
                "{0}Ort1{0};" +
                "{0}Telefon1{0};" +
                "{0}Mobilfunk1{0};" +
                "{0}Telefax1{0};" +
                "{0}EMail1{0};" +
                "{0}Strasse2{0};" +
                "{0}PLZ2{0};" +
                "{0}Ort2{0};" +
                "{0}Telefon2{0};" +
                "{0}Mobilfunk2{0};" +
                "{0}Telefax2{0};" +
                "{0}EMail2{0};" +
                "{0}Bank1{0};" +
                "{0}BLZ1{0};" +
                "{0}Kto1{0};" +
                "{0}KtoInhaberName1{0};" +
                "{0}Bank2{0};" +
                "{0}BLZ2{0};" +
                "{0}Kto2{0};" +
                "{0}KtoInhaberName2{0};" +
                "{0}VerwalterBüro{0};" +
                "{0}VerwalterVorname{0};" +
                "{0}VerwalterName{0};" +
                "{0}VerwalterStraße{0};" +
                "{0}VerwalterPLZ{0};" +
                "{0}VerwalterOrt{0};" +
                "{0}VerwalterTelefon{0};" +
                "{0}VerwalterMobilfunk{0};" +
                "{0}VerwalterTelefax{0};" +
                "{0}VerwalterEMail{0};" +
                "{0}VerwalterBank{0};" +
                "{0}VerwalterKonto{0};" +
                "{0}Anrede{0};" +
                "{0}Briefanrede{0};" +
                "{0}BriefanredeEnde{0};" +
                "{0}VerwalterBLZ{0}", "\"");
            sb.Append(header);
            // Only the Slave entries of the first Master are exported; further Masters are ignored
            // and null entries are skipped.
            if (list.Count > 0 && list[0]?.Slave != null)
                foreach (var m in list[0].Slave)
                {
                    if (m == null) continue;
                    sb.AppendLine();
                    // Values are wrapped in double quotes as they stand. The BLZ and Kto columns
                    // carry the BIC and IBAN, BriefanredeEnde always carries a comma, and
                    // VerwalterKonto and VerwalterBLZ carry the manager account's IBAN and BIC,
                    // empty when there is no account.
                    sb.Append("\"" + m.Miteigentumsanteile.ToString() + "\";");
                    sb.Append("\"" + m.AnredeReport + "\";");
                    sb.Append("\"" + m.BriefanredeReport + "\";");
                    sb.Append("\"" + m.Firma + "\";");
                    sb.Append("\"" + m.Vorname + "\";");
                    sb.Append("\"" + m.Nachname + "\";");
                    sb.Append("\"" + m.Strasse1 + "\";");
                    sb.Append("\"" + m.Plz1 + "\";");
                    sb.Append("\"" + m.Ort1 + "\";");
                    sb.Append("\"" + m.Telefon1 + "\";");
                    sb.Append("\"" + m.Mobil1 + "\";");
                    sb.Append("\"" + m.Telefax1 + "\";");
                    sb.Append("\"" + m.Email1 + "\";");
                    sb.Append("\"" + m.Strasse2 + "\";");
                    sb.Append("\"" + m.Plz2 + "\";");
                    sb.Append("\"" + m.Ort2 + "\";");
                    sb.Append("\"" + m.Telefon2 + "\";");
                    sb.Append("\"" + m.Mobil2 + "\";");
                    sb.Append("\"" + m.Telefax2 + "\";");
                    sb.Append("\"" + m.Email2 + "\";");
                    sb.Append("\"" + m.Bank1 + "\";");
                    sb.Append("\"" + m.Bic1 + "\";");
                    sb.Append("\"" + m.Iban1 + "\";");
                    sb.Append("\"" + m.Kontoinhaber1 + "\";");
                    sb.Append("\"" + m.Bank2 + "\";");
                    sb.Append("\"" + m.Bic2 + "\";");
                    sb.Append("\"" + m.Iban2 + "\";");
                    sb.Append("\"" + m.Kontoinhaber2 + "\";");
                    sb.Append("\"" + m.Verwalter.Firma + "\";");
                    sb.Append("\"" + m.Verwalter.Vorname + "\";");
                    sb.Append("\"" + m.Verwalter.Nachname + "\";");
                    sb.Append("\"" + m.Verwalter.Strasse + "\";");
                    sb.Append("\"" + m.Verwalter.Plz + "\";");
                    sb.Append("\"" + m.Verwalter.Ort + "\";");
                    sb.Append("\"" + m.Verwalter.Telefon + "\";");
                    sb.Append("\"" + m.Verwalter.Mobilfunk + "\";");
                    sb.Append("\"" + m.Verwalter.Telefax + "\";");
                    sb.Append("\"" + m.Verwalter.Email + "\";");
                    sb.Append("\"" + m.Verwalter.Bankkonto?.Institut + "\";");
                    sb.Append("\"" + m.Verwalter.Bankkonto?.Iban + "\";");
                    sb.Append("\"" + m.Anrede + "\";");
                    sb.Append("\"" + m.Briefanrede + "\";");
                    sb.Append("\",\";");
                    sb.Append("\"" + m.Verwalter.Bankkonto?.Bic + "\"");
                }
            else
            {
                sb.AppendLine();
                // With no rows a single empty record is written instead: one semicolon per header
                // separator, giving 44 empty fields.
                for (var i = 0; i < header.Length; i++)
                    if (header[i].ToString() == ";")
                        sb.Append(";");
            }
            return sb.ToString();
        }

        private void CreateSource([NotNull] List<Master> list, [NotNull] string path)
        {
            Logger.Log("BlSerienbrief.CreateDataSource(list)");
            string daten = GetWordString(list);
            try
            {
                // An earlier data file is removed first; a failure is rethrown as an
                // ApplicationException whose message asks the user to close Word documents.
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Kann die Datei '" + path + "' nicht löschen. Schließen alle Word-Dokumente. (" + ex.Message + ")");
            }
            // The using declaration closes the writer at the end of the method, so the file is
            // complete before CreateSerienbrief hands it on.
            using var wordWriter = File.CreateText(path);
            wordWriter.Write(daten);
        }

    }
}
