/*
 * Creates an encrypted, commented backup archive from a directory tree. DoWork remembers the
 * target path, builds a configured CDZipNET through GetNewZip, attaches progress and message
 * handlers and starts compression by assigning ActionDZ. Progress is forwarded through StatusMajor
 * and StatusMinor, where a handler can cancel. Component messages and response codes that have a
 * known German text end in ApplicationException.
 */
using System;
using Lib.Annotations;
using Lib.Events;

namespace Lib.Backup
{
    public class ZipWrapper
    {
        #region Ereignisse

        /// <summary>
        /// Fed by ZipMajorStatus with the overall percent and item name; setting Cancel in the
        /// handler passes 1 back to the component.
        /// </summary>
        public EventHandler<IntCancelEventArgs> StatusMajor;

        /// <summary>
        /// Per-file counterpart of StatusMajor, fed by Zip_ZipMinorStatus.
        /// </summary>
        public EventHandler<IntCancelEventArgs> StatusMinor;

        #endregion Ereignisse

        #region Instanzfelder

        /// <summary>
        /// Set at the start of DoWork so the message callback, which gets no path argument, can
        /// name the drive of the archive being written. It is null until the first DoWork.
        /// </summary>
        private string _zipPath;

        #endregion Instanzfelder

        #region DoWork

        /// <summary>
        /// After the run, a response code is thrown only when GetErrorMessage has a text for it; OK
        /// and unmapped codes return normally. The using block disposes the component even when a
        /// callback throws.
        /// </summary>
        public void DoWork(string itemsDir, [NotNull] string zipPath, string kommentar)
        {
            Logger.Log("ZipWrapper.DoWork()");
            Logger.IndentLevel++;

            _zipPath = zipPath;

            using (var zip = GetNewZip(itemsDir, zipPath, kommentar))
            {
                zip.ZipMajorStatus += ZipMajorStatus;
                zip.ZipMinorStatus += Zip_ZipMinorStatus;
                zip.ZipMessageCallback += Zip_ZipMessageCallback;

                zip.ActionDZ = CDZipNET.DZACTION.DZACT_ZIP;

                if (zip.ErrorCode != CDZipNET.ZIPRESPONSE.ZRESP_OK)
                {
                    string message = GetErrorMessage(zip.ErrorCode);
                    if (message != null)
                    {
                        throw new ApplicationException(message);
                    }
                }
            }

            Logger.IndentLevel--;
            Logger.Log("ZipWrapper.DoWork()-finisch");
        }

        /// <summary>
        /// Unlike the unzip side, there are no comment or password messages to acknowledge. Each
        /// listed ID, and each ProcessZipResponse code with a known text, sets rc to 1 and throws
        /// from the callback.
        /// </summary>
        private void Zip_ZipMessageCallback(CDZipNET.MSGID msgId, uint mbType, int p1, int p2, ref string lpsz1, ref string lpsz2, ref int rc)
        {
            // Drive root of the archive path, e.g. "E:\" for "E:\Sich\a.zip".
            string laufwerk = System.IO.Directory.GetDirectoryRoot(_zipPath);
            string fehler = null;

            switch (msgId)
            {
                case CDZipNET.MSGID.MSGID_AccessLogicalDrive:
                    fehler = "Auf Laufwerk " + laufwerk + " kann nicht zugegriffen werden!";
                    break;
                case CDZipNET.MSGID.MSGID_ErrorOpeningZIPFile:
                    fehler = "Fehler beim Öffnen der ZIP-Datei!";
                    break;
                case CDZipNET.MSGID.MSGID_ErrorReadingZIPFile:
                    fehler = "Fehler beim Lesen der ZIP-Datei";
                    break;
                case CDZipNET.MSGID.MSGID_ErrorWritingZIPFile:
                    fehler = "Fehler beim Schreiben der ZIP-Datei!";
                    break;
                case CDZipNET.MSGID.MSGID_SourceAndDestinationDrivesSame:
                    fehler = "Ziel- und Quelllaufwerke dürfen nicht übereinstimmen!";
                    break;
                case CDZipNET.MSGID.MSGID_ErrorFormattingDisk:
                    fehler = "Fehler beim Formatieren des Datenträgers!";
                    break;
                case CDZipNET.MSGID.MSGID_ProcessZipResponse:
                    fehler = GetErrorMessage((CDZipNET.ZIPRESPONSE)p1);
                    break;
            }

            if (fehler != null)
            {
                rc = 1;

                throw new ApplicationException(fehler);
            }
        }

        /// <summary>
        /// Without a StatusMinor handler, bCancel is left as the component passed it.
        /// </summary>
        private void Zip_ZipMinorStatus(string itemName, int percent, ref int bCancel)
        {
            // Fortschrittsbalken Dateien
            if (StatusMinor != null)
            {
                var ev = new IntCancelEventArgs(percent, itemName, false);
                StatusMinor(this, ev);
                bCancel = ev.Cancel ? 1 : 0;
            }
        }

        /// <summary>
        /// Same forwarding as Zip_ZipMinorStatus, for the overall progress.
        /// </summary>
        private void ZipMajorStatus(string itemName, int percent, ref int bCancel)
        {
            // Fortschrittsbalken Array
            if (StatusMajor != null)
            {
                var ev = new IntCancelEventArgs(percent, itemName, false);
                StatusMajor(this, ev);
                bCancel = ev.Cancel ? 1 : 0;
            }
        }

        /// <summary>
        /// ItemList quotes "&lt;itemsDir&gt;\*.*" so spaces in the folder do not split it;
        /// "C:\Meine Daten" becomes "\"C:\Meine Daten\*.*\"". EncryptCode is the same literal
        /// UnzipWrapper passes as its decrypt code, which lets that class open the result. The
        /// archive comment given here is what UnzipWrapper later reads as Description.
        /// </summary>
        [NotNull]
        private CDZipNET GetNewZip(string itemsDir, string zipPath, string kommentar)
        {
            var zip = new CDZipNET
            {
                BackgroundProcessFlag = true, // Effektive Bearbeitung
                UseEncodedBinary = false, // Mime-Codierung
                WaitSeconds = 0, // unbenutzt

                AddCommentFlag = true,
                Comment = kommentar,

                AfterDateFlag = false, // Dateidatum implizieren
                ConvertLFToCRLFFlag = false, // CR/LF Konvertierung
                DeleteOriginalFlag = false, // Komprimierte Dateien löschen
                DiagnosticFlag = false, // Diagnosemeldungen
                DontCompressTheseSuffixesFlag = false, // Suffixe nicht komprimieren
                DosifyFlag = false, // Namen in 8.3 format
                EncryptFlag = true, // Dateien verschlüsseln
                EncryptCode = "KillePop",
                ExcludeFollowingFlag = false, // Exclude Liste
                GrowExistingFlag = false, // Zip-Datei erweitern
                IncludeOnlyFollowingFlag = false, // Include Liste
                IncludeVolumeFlag = false, // Diskettennamen beibehalten
                ItemList = "\"" + itemsDir + "\\*.*\"",
                ZipSubOptions = CDZipNET.ZIPSUBOPTION.ZOPT_RememberFolders,
                NoDirectoryEntriesFlag = false, // Directory Entries in Zip
                NoDirectoryNamesFlag = false, // Dateinamen weglassen
                OldAsLatestFlag = false, // Datum der .ZIP-Datei verwenden
                QuietFlag = true, // Keine Meldungen von ZIP
                RecurseFlag = true, // Unter directories suchen
                LargeZIPFilesFlag = false,

                ZIPFile = zipPath,
                ZIPString = "",
                MemoryBlock = null,
                MemoryBlockSize = 0,

                // Genutzte Ereignisse
                MajorStatusFlag = true,
                MinorStatusFlag = true,
                MessageCallbackFlag = true,
                RenameCallbackFlag = false,

                CompressionFactor = 19 // immer benutzt
            };

            return zip;
        }

        #endregion DoWork

        #region Hilfsfunktionen

        /// <summary>
        /// Same mapping as UnzipWrapper.GetErrorMessage. It returns null for OK and for any
        /// unlisted code, so DoWork and the message callback ignore those.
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
