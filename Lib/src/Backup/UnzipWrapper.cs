/*
 * Restores backup archives made by the program. The constructor checks that the archive and the
 * target directory exist, then reads the archive's backup type, comment and entry count once.
 * DoWork first validates every entry path. It then extracts on a fresh component in up to two
 * passes: first the filtered ordinary entries, then the Current folder. Each operation builds its
 * own configured CDUnZipNET through GetZip and starts it by assigning ActionDZ. The component's
 * progress callbacks are forwarded as StatusMajor and StatusMinor, and its messages become
 * ApplicationException with German text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Lib.Annotations;
using Lib.Enums;
using Lib.Events;
using Lib.Tasks;

namespace Lib.Backup
{
    public class UnzipWrapper
    {
        #region Ereignisse

        /// <summary>
        /// Public delegate field raised by ZipMajorStatus with the overall percent and the item
        /// name. A handler that sets Cancel makes the component receive 1 in its cancel argument.
        /// </summary>
        public EventHandler<IntCancelEventArgs> StatusMajor;

        /// <summary>
        /// Per-file counterpart of StatusMajor, fed by ZipMinorStatus.
        /// </summary>
        public EventHandler<IntCancelEventArgs> StatusMinor;

        /// <summary>
        /// Raised by UnzipAnderes with the filtered entry list just before those entries are
        /// extracted.
        /// </summary>
        public EventHandler<ListStringEventArgs> ItemsToUnzip;

        #endregion Ereignisse

        #region Konstanten

        /// <summary>
        /// Passed as DecryptCode in GetZip. ZipWrapper encrypts with the same literal, and a
        /// mismatch reaches ZipMessageCallback as MSGID_PasswordDIfferent.
        /// </summary>
        private const string _DecryptCode = "KillePop";

        /// <summary>
        /// Folder prefix of the entries that UnzipCurrentDb extracts separately. GetItemsToUnzip_
        /// skips any name containing it unless mitCurrent is set, and the ordinal search makes that
        /// test case-sensitive.
        /// </summary>
        private const string _CurrentOrdner = "Current";

        #endregion Konstanten

        #region Felder

        [NotNull]
        private readonly string _filePath;

        [NotNull]
        private readonly string _zielDirectory;

        #endregion Felder

        #region Konstruktoren

        /// <summary>
        /// Both paths are checked before they are stored, so every later GetZip call starts from an
        /// existing archive and target directory. Ini then fills SicherungTyp, Description and
        /// AnzahlDateien, so they hold values once the constructor returns.
        /// </summary>
        public UnzipWrapper([NotNull] string filePath, [NotNull] string zielDirectory)
        {
            Logger.Log("UnzipWrapper.Constructor(file=" + filePath + ", dir=" + zielDirectory + ")");
            Logger.IndentLevel++;

            if (!File.Exists(filePath))
            {
                throw new ApplicationException("Datei '" + filePath + "' existiert nicht!");
            }

            if (!Directory.Exists(zielDirectory))
            {
                throw new ApplicationException("Verzeichnis '" + zielDirectory + "' existiert nicht!");
            }

            _filePath = filePath;
            _zielDirectory = zielDirectory;

            Ini();

            Logger.IndentLevel--;
            Logger.Log("UnzipWrapper.Constructor()-finisch");
        }

        #endregion Konstruktor

        #region Properties

        /// <summary>
        /// Kind of backup derived from the archive's contents by GetSicherungTyp, not from its
        /// comment.
        /// </summary>
        public SicherungTyp SicherungTyp
        {
            get;
            private set;
        }

        /// <summary>
        /// Archive comment read at construction. GetItemsToUnzip_ hands it to
        /// BackupHelper.IsRestoreAllowed when it decides about existing system reports.
        /// </summary>
        public string Description
        {
            get;
            private set;
        }

        /// <summary>
        /// Entry count from the count action; it bounds the listing loops in GetItemsToUnzip_ and
        /// PruefeEintraege.
        /// </summary>
        public int AnzahlDateien
        {
            get;
            private set;
        }

        #endregion Properties

        #region Ini

        /// <summary>
        /// One component serves all three reads. GetSicherungTyp runs first and its last
        /// GetFileCount call uses nurDb false, so the comment and count reads after it run with
        /// Filespec "*.*" rather than "*.hvd".
        /// </summary>
        private void Ini()
        {
            Logger.Log("UnzipWrapper.Ini()");
            Logger.IndentLevel++;

            var unzip = GetZip();

            SicherungTyp = GetSicherungTyp(unzip);
            Description = GetKommentar(unzip);
            AnzahlDateien = GetAnzahlDateien(unzip);

            Logger.IndentLevel--;
            Logger.Log("UnzipWrapper.Ini()-finisch");
        }

        /// <summary>
        /// Returns a new component on each call, with decryption on, overwrite and recursion
        /// enabled, Filespec "*.*" and all three callback flags set. Callers attach their own
        /// handlers; DoWork, GetItemsToUnzip and PruefeEintraege wrap it in using.
        /// </summary>
        [NotNull]
        private CDUnZipNET GetZip()
        {
            Logger.Log("UnzipWrapper.GetZip(" + _filePath + ")");

            var info = new FileInfo(_filePath);

            return new CDUnZipNET
            {
                UseEncodedBinary = false,
                WaitSeconds = 0, // unbenutzt
                BackgroundProcessFlag = true, // Effektive Bearbeitung

                DecryptCode = _DecryptCode,
                DecryptFlag = true,

                Destination = _zielDirectory,
                ZIPFile = info.FullName,
                Filespec = "*.*",

                QuietFlag = true, // Keine Meldungen von ZIP
                OverwriteFlag = true, // überschreiben
                RecurseFlag = true, // Unter directories suchen
                NoDirectoryItemsFlag = false, // Items im Root ignorieren
                NoDirectoryNamesFlag = false, // Dateinamen weglassen

                MajorStatusFlag = true,
                MinorStatusFlag = true,
                MessageCallbackFlag = true
            };
        }

        #endregion Ini

        #region DoWork

        /// <summary>
        /// PruefeEintraege runs on its own component before anything is written, so a bad entry
        /// path stops the restore with nothing extracted. The two passes then share one component.
        /// Documents runs only UnzipAnderes, CurrentDatabase runs only UnzipCurrentDb, and every
        /// other type runs both, ordinary entries first.
        /// </summary>
        public void DoWork([NotNull] BackupHelper backupHelper, SicherungTyp sicherungTyp)
        {
            Logger.Log(string.Format("UnzipWrapper.DoWork({0})", sicherungTyp));
            Logger.IndentLevel++;

            PruefeEintraege();

            using (var unzip = GetZip())
            {
                // Handlers are attached only to this component, so the checks in PruefeEintraege
                // raise no progress events and throw no message-based exceptions.
                unzip.UnZipMajorStatus += ZipMajorStatus;
                unzip.UnZipMinorStatus += ZipMinorStatus;
                unzip.UnZipMessageCallback += ZipMessageCallback;

                if (sicherungTyp != SicherungTyp.CurrentDatabase)
                {
                    UnzipAnderes(backupHelper, sicherungTyp, unzip);
                }

                if (sicherungTyp != SicherungTyp.Documents)
                {
                    UnzipCurrentDb(unzip);
                }
            }

            Logger.IndentLevel--;
            Logger.Log(string.Format("UnzipWrapper.DoWork({0})-finisch", sicherungTyp));
        }

        /// <summary>
        /// Reuses the component from DoWork with only Filespec changed to "Current\*". It therefore
        /// extracts everything under that folder into the same target with the same options.
        /// </summary>
        private void UnzipCurrentDb([NotNull] CDUnZipNET zip)
        {
            Logger.Log("UnzipWrapper.UnzipCurrentDb()");
            Logger.IndentLevel++;

            string zipFilter = _CurrentOrdner + "\\*";
            zip.Filespec = zipFilter; // noch eine zweite Zip-Aktion für die current-Datenbank

            zip.ActionDZ = CDUnZipNET.DUZACTION.DUZACT_UNZIP;

            Logger.IndentLevel--;
            Logger.Log("UnzipWrapper.UnzipCurrentDb()-finisch");
        }

        /// <summary>
        /// Lists the permitted entries, announces them through ItemsToUnzip, then extracts just
        /// those by quoting them into Filespec. After the run, a response other than OK is thrown
        /// only when GetErrorMessage has a text for it; unmapped codes return normally.
        /// </summary>
        private void UnzipAnderes([NotNull] BackupHelper backupHelper, SicherungTyp sicherungTyp, [NotNull] CDUnZipNET zip)
        {
            List<string> items = GetItemsToUnzip_(backupHelper, sicherungTyp, zip);

            // damit der Protokollierung mitbekommt, wann es gestartet wird
            if (ItemsToUnzip != null)
            {
                ItemsToUnzip(this, new ListStringEventArgs(items));
            }

            string zipFilter = GetZipFilter(items);
            zip.Filespec = zipFilter;

            zip.ActionDZ = CDUnZipNET.DUZACTION.DUZACT_UNZIP;

            if (zip.ErrorCode != CDUnZipNET.UNZIPRESPONSE.UZRESP_OK)
            {
                string message = GetErrorMessage(zip.ErrorCode);
                if (message != null)
                {
                    throw new ApplicationException(message);
                }
            }
        }

        /// <summary>
        /// Example: ["a b.txt", "x.hvd"] becomes "\"a b.txt\" \"x.hvd\"" after the trailing space
        /// is trimmed. An empty list gives "*.*", so the pass then matches every entry.
        /// </summary>
        private string GetZipFilter([NotNull] List<string> items)
        {
            var builder = new StringBuilder();

            // Leerzeichen in den Dateinamen ist nicht zulässig für Filespec
            // daher: Dateiname in Anführungszeichen setzen
            foreach (string item in items)
            {
                builder.Append("\"");
                builder.Append(item);
                builder.Append("\" ");
            }

            string filter = builder.ToString().Trim();
            if (string.IsNullOrEmpty(filter))
            {
                filter = "*.*";
            }

            return filter;
        }

        /// <summary>
        /// Public listing that uses the type detected from the archive and includes Current
        /// entries. It runs on its own component, which is disposed afterwards.
        /// </summary>
        [NotNull]
        public List<string> GetItemsToUnzip([NotNull] BackupHelper backupHelper)
        {
            using (CDUnZipNET zip = GetZip())
            {
                return GetItemsToUnzip_(backupHelper, SicherungTyp, zip, true);
            }
        }

        /// <summary>
        /// For each of the AnzahlDateien entries it runs the list action and reads zi_FileName. A
        /// name is kept if it passes the Current filter, matches the ArchivHelper pattern for the
        /// type and is not a bare directory, since Path.GetFileName returns empty for "Docs\". For
        /// document types, a system report that already exists in the target is kept only when
        /// IsRestoreAllowed accepts Description.
        /// </summary>
        [NotNull]
        private List<string> GetItemsToUnzip_([NotNull] BackupHelper backupHelper, SicherungTyp sicherungTyp, [NotNull] CDUnZipNET zip, bool mitCurrent = false)
        {
            var archiv = new ArchivHelper(GetArchiveType(sicherungTyp));

            var items = new List<string>();

            for (int i = 0; i < AnzahlDateien; i++)
            {
                zip.ActionDZ = CDUnZipNET.DUZACTION.DUZACT_LIST;

                string datname = zip.zi_FileName;

                // Prüfung: Progs drin und keine Directory-Namen
                if (mitCurrent || datname.IndexOf(_CurrentOrdner, StringComparison.Ordinal) == -1)
                {
                    if (archiv.IsMatch(datname) && !string.IsNullOrEmpty(Path.GetFileName(datname)))
                    {
                        bool unzipErlaubt = true;

                        if (sicherungTyp == SicherungTyp.Documents || sicherungTyp == SicherungTyp.DatabaseAndDocuments)
                        {
                            if (backupHelper.IsSystemReport(datname) && File.Exists(Path.Combine(_zielDirectory, datname)))
                            {
                                unzipErlaubt = backupHelper.IsRestoreAllowed(Description);
                            }
                        }

                        Logger.Log(string.Format("File={0}, unzipErlaubt={1}", datname, unzipErlaubt));

                        if (unzipErlaubt)
                        {
                            items.Add(datname);
                        }
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Database maps to Datenbanken and Documents to Documente. Every other value, including
        /// Databases, DatabaseAndDocuments, CurrentDatabase and None, falls to the combined type.
        /// </summary>
        private ArchivType GetArchiveType(SicherungTyp sicherungTyp)
        {
            switch (sicherungTyp)
            {
                case SicherungTyp.Database:
                    return ArchivType.Datenbanken;

                case SicherungTyp.Documents:
                    return ArchivType.Documente;

                default:
                    return ArchivType.DatenbankenUndDokumente;
            }
        }

        /// <summary>
        /// Maps known message IDs to German texts, sets rc to 1 and throws from inside the
        /// callback. The two comment messages set rc to 0 and let the run continue. Unlisted IDs,
        /// and ProcessUnZipResponse codes without a text, leave rc untouched and do not throw.
        /// </summary>
        private void ZipMessageCallback(CDUnZipNET.MSGID msgId, uint mbType, int p1, int p2, ref string lpsz1, ref string lpsz2, ref int rc)
        {
            // Root of the target, e.g. "C:\" for "C:\Daten\Ziel"; only the drive access message
            // uses it.
            string laufwerk = Directory.GetDirectoryRoot(_zielDirectory);
            string fehler = null;

            switch (msgId)
            {
                case CDUnZipNET.MSGID.MSGID_AccessLogicalDrive:
                    fehler = "Auf Laufwerk " + laufwerk + " kann nicht zugegriffen werden!";
                    break;
                case CDUnZipNET.MSGID.MSGID_ErrorOpeningZIPFile:
                    fehler = "Fehler beim Öffnen der ZIP-Datei!";
                    break;
                case CDUnZipNET.MSGID.MSGID_ErrorReadingZIPFile:
                    fehler = "Fehler beim Lesen der ZIP-Datei";
                    break;
                case CDUnZipNET.MSGID.MSGID_ErrorWritingZIPFile:
                    fehler = "Fehler beim Schreiben der ZIP-Datei!";
                    break;
                case CDUnZipNET.MSGID.MSGID_TargetNotRemovable:
                    fehler = "Beim angegebenen Laufwerk handelt es sich nicht um ein Laufwerk für Wechselmedien!";
                    break;
                case CDUnZipNET.MSGID.MSGID_SourceAndDestinationDrivesSame:
                    fehler = "Ziel- und Quelllaufwerke dürfen nicht übereinstimmen!";
                    break;
                case CDUnZipNET.MSGID.MSGID_PasswordDIfferent:
                    fehler = "Bei der ZIP-Datei handelt es sich nicht um eine Sicherungsdate des HausVerwaltungs! Das Passwort stimmt nicht überein!";
                    break;
                case CDUnZipNET.MSGID.MSGID_ErrorFormattingDisk:
                    fehler = "Fehler beim Formatieren des Datenträgers!";
                    break;
                case CDUnZipNET.MSGID.MSGID_ProcessUnZipResponse:
                    // Here p1 carries the response code. It is cast to the zip response enum, and
                    // a null text means no error.
                    fehler = GetErrorMessage((CDZipNET.ZIPRESPONSE)p1);
                    break;
                case CDUnZipNET.MSGID.MSGID_FileComment:
                    rc = 0; // weitermachen
                    break;
                case CDUnZipNET.MSGID.MSGID_ArchiveComment:
                    rc = 0; // weitermachen
                    break;
            }

            if (fehler != null)
            {
                rc = 1;

                throw new ApplicationException(fehler);
            }
        }

        /// <summary>
        /// Without a StatusMinor handler, cancel keeps the value the component passed in. With one,
        /// Cancel true becomes 1 and false becomes 0.
        /// </summary>
        private void ZipMinorStatus(string itemName, int percent, ref int cancel)
        {
            // Fortschrittsbalken Dateien
            if (StatusMinor != null)
            {
                var ev = new IntCancelEventArgs(percent, itemName, false);
                StatusMinor(this, ev);
                cancel = ev.Cancel ? 1 : 0;
            }
        }

        /// <summary>
        /// Same forwarding as ZipMinorStatus, for the overall progress.
        /// </summary>
        private void ZipMajorStatus(string itemname, int percent, ref int cancel)
        {
            // Fortschrittsbalken Array
            if (StatusMajor != null)
            {
                var ev = new IntCancelEventArgs(percent, itemname, false);
                StatusMajor(this, ev);
                cancel = ev.Cancel ? 1 : 0;
            }
        }

        #endregion DoWork

        #region Hilfsfunktionen

        /// <summary>
        /// Rejects the archive if any entry would land outside the target directory. Leading
        /// slashes are stripped, a still-rooted name such as "C:\x" fails, and the rest is resolved
        /// against basis. Both sides end in a separator, so with basis "D:\Ziel\" the entry
        /// "..\Ziel2\a" resolves to "D:\Ziel2\a\" and fails rather than matching "D:\Ziel". Empty
        /// names are skipped, and the comparison ignores case.
        /// </summary>
        private void PruefeEintraege()
        {
            char[] trenner = { '\\', '/' };
            // Normalizing and appending exactly one separator, e.g. turning "D:\Ziel\\" into
            // "D:\Ziel\", keeps the StartsWith check exact.
            string basis = Path.GetFullPath(_zielDirectory).TrimEnd(trenner) + Path.DirectorySeparatorChar;

            using (var zip = GetZip())
            {
                for (int i = 0; i < AnzahlDateien; i++)
                {
                    zip.ActionDZ = CDUnZipNET.DUZACTION.DUZACT_LIST;

                    string datname = zip.zi_FileName;
                    if (string.IsNullOrEmpty(datname))
                    {
                        continue;
                    }

                    string relativ = datname.TrimStart(trenner);
                    if (Path.IsPathRooted(relativ))
                    {
                        throw new ApplicationException("Ungültiger Eintrag '" + datname + "' in der ZIP-Datei!");
                    }

                    // An entry naming the target itself, such as ".", resolves to basis and
                    // passes.
                    string ziel = Path.GetFullPath(Path.Combine(basis, relativ)).TrimEnd(trenner) + Path.DirectorySeparatorChar;
                    if (!ziel.StartsWith(basis, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new ApplicationException("Ungültiger Eintrag '" + datname + "' in der ZIP-Datei!");
                    }
                }
            }
        }

        /// <summary>
        /// Runs the count action and returns ReturnCount; Ini fixes AnzahlDateien from it.
        /// </summary>
        private static int GetAnzahlDateien([NotNull] CDUnZipNET unzip)
        {
            unzip.ActionDZ = CDUnZipNET.DUZACTION.DUZACT_COUNT;

            return unzip.ReturnCount;
        }

        /// <summary>
        /// Both comment actions run in turn, and the result is what ReturnString holds after the
        /// second.
        /// </summary>
        private static string GetKommentar([NotNull] CDUnZipNET unzip)
        {
            unzip.ActionDZ = CDUnZipNET.DUZACTION.DUZACT_ARCHIVE_COMMENT_NOGUI;
            unzip.ActionDZ = CDUnZipNET.DUZACTION.DUZACT_ARCHIVE_COMMENT;

            return unzip.ReturnString;
        }

        /// <summary>
        /// Compares the count of "*.hvd" matches with the count of all matches. When there are at
        /// least two entries and any database, two are subtracted from the total first. Examples: 5
        /// entries with 3 databases gives 3 == 3, so Databases. A single database entry stays at 1
        /// == 1, so Database. 6 entries with 2 databases gives 4 != 2, so DatabaseAndDocuments. 3
        /// entries with no database gives Documents. 2 entries with 1 database drop to 0 and stay
        /// None.
        /// </summary>
        private static SicherungTyp GetSicherungTyp([NotNull] CDUnZipNET unzip)
        {
            SicherungTyp sicherungTyp = SicherungTyp.None;

            int anzahlDb = GetFileCount(unzip, true);
            int anzahlAlle = GetFileCount(unzip, false);

            if (anzahlAlle > 1 && anzahlDb > 0)
            {
                anzahlAlle = anzahlAlle - 2;
            }

            if (anzahlAlle > 0)
            {
                if (anzahlAlle == anzahlDb)
                {
                    sicherungTyp = anzahlDb == 1 ? SicherungTyp.Database : SicherungTyp.Databases;
                }
                else
                {
                    sicherungTyp = anzahlDb > 0 ? SicherungTyp.DatabaseAndDocuments : SicherungTyp.Documents;
                }
            }

            return sicherungTyp;
        }

        /// <summary>
        /// Runs a search with the chosen pattern and returns ReturnCount; the pattern stays set on
        /// the component afterwards.
        /// </summary>
        private static int GetFileCount([NotNull] CDUnZipNET unzip, bool nurDb)
        {
            string filter = nurDb ? "*.hvd" : "*.*";

            unzip.Filespec = filter;
            unzip.ActionDZ = CDUnZipNET.DUZACTION.DUZACT_GOSEARCH;

            return unzip.ReturnCount;
        }

        /// <summary>
        /// Returns null for OK and for every unlisted code, which UnzipAnderes and
        /// ZipMessageCallback treat as no error. Two creation failures share one text.
        /// </summary>
        private string GetErrorMessage(CDZipNET.ZIPRESPONSE errorCode)
        {
            string sError;
            switch (errorCode)
            {
                case CDZipNET.ZIPRESPONSE.ZRESP_ALREADY_ACTIVE:
                    sError = "Eine weitere ZIP-Aktion wird durchgeführt. Bitte warten Sie, bis die andere Operation abgeschlossen ist!";
                    break;
                case CDZipNET.ZIPRESPONSE.ZRESP_BAD_ARCHIVE:
                    sError = "Unerwartetes Ende der ZIP-Datei";
                    break;
                case CDZipNET.ZIPRESPONSE.ZRESP_DLG_INVALID_ZIPFILE:
                    sError = "Fehler in ZIP-Datei!";
                    break;
                case CDZipNET.ZIPRESPONSE.ZRESP_INSUFFICIENTMEM:
                    sError = "Kein Speicher mehr verfügbar!";
                    break;
                case CDZipNET.ZIPRESPONSE.ZRESP_INTERNAL_ERROR:
                    sError = "Logischer Fehler in der ZIP-Komponente!";
                    break;
                case CDZipNET.ZIPRESPONSE.ZRESP_INVALID_BUFFER:
                    sError = "entry too large to split";
                    break;
                case CDZipNET.ZIPRESPONSE.ZRESP_INVALID_COMMENT:
                    sError = "Ungültiger Kommentar!";
                    break;
                case CDZipNET.ZIPRESPONSE.ZRESP_INVALID_FILE:
                    sError = "Ungültige ZIP-Datei oder unzureichender Speicherplatz!";
                    break;
                case CDZipNET.ZIPRESPONSE.ZRESP_MEMO_ABORTED:
                    sError = "Vorgang wurde abgebrochen!";
                    break;
                case CDZipNET.ZIPRESPONSE.ZRESP_READ_ERRORSWAPFILE:
                    sError = "Fehler beim Erzeugen der temporären Dateien!";
                    break;
                case CDZipNET.ZIPRESPONSE.ZRESP_READING_FILES:
                    sError = "Fehler beim Lesen der Dateien!";
                    break;
                case CDZipNET.ZIPRESPONSE.ZRESP_REBUILD_CANCELLED:
                    sError = "nichts zu tun...";
                    break;
                case CDZipNET.ZIPRESPONSE.ZRESP_SPECIFIED_FILES_NOT_FOUND:
                    sError = "Die angegebene Datei existiert nicht!";
                    break;
                case CDZipNET.ZIPRESPONSE.ZRESP_UNABLE_TO_CREATE_DEST_ZIP:
                case CDZipNET.ZIPRESPONSE.ZRESP_UNABLE_TO_CREATE_OUTPUTFILE:
                    sError = "Ausgabedatei konnte nicht geschrieben werden!";
                    break;
                case CDZipNET.ZIPRESPONSE.ZRESP_USAGE_SPECIFIED:
                    sError = "Falsche Parameters";
                    break;
                case CDZipNET.ZIPRESPONSE.ZRESP_USER_CANCELED_OPERATION:
                    sError = "Die Operation wurde abgebrochen!";
                    break;
                case CDZipNET.ZIPRESPONSE.ZRESP_USER_CANCELED_REBUILD:
                    sError = "Die angegebene Datei konnte nicht geöffnet werden!";
                    break;
                case CDZipNET.ZIPRESPONSE.ZRESP_USER_CANCELED_SPANNING:
                    sError = "Medien- oder Laufwerksfehler!";
                    break;
                case CDZipNET.ZIPRESPONSE.ZRESP_VOLUME_SIZINGS_INVALID:
                    sError = "bad Multi-Volume control parameters";
                    break;
                case CDZipNET.ZIPRESPONSE.ZRESP_VOLUME_TYPE_INVALID_FOR_OPERATION:
                    sError = "Improper usage of a Multi-Volume Zip File";
                    break;
                default:
                    sError = null;
                    break;
            }

            return sError;
        }

        #endregion Hilfsfunktionen
    }
}
