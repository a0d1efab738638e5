// Stand-in for the zip component's CDUnZipNET (lists, searches and unpacks zip archives), handing
// on to System.IO.Compression. It shares the result codes of CDZipNET. System.IO.Compression has
// no zip decryption: DecryptFlag/DecryptCode are kept, encrypted entries can't be unpacked.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

public class CDUnZipNET : IDisposable
{
    public enum DUZACTION
    {
        DUZACT_NOTHING = 0, DUZACT_UNZIP, DUZACT_LIST, DUZACT_COUNT, DUZACT_GOSEARCH,
        DUZACT_ARCHIVE_COMMENT, DUZACT_ARCHIVE_COMMENT_NOGUI
    }

    public enum MSGID
    {
        MSGID_AccessLogicalDrive, MSGID_ErrorOpeningZIPFile, MSGID_ErrorReadingZIPFile, MSGID_ErrorWritingZIPFile,
        MSGID_TargetNotRemovable, MSGID_SourceAndDestinationDrivesSame, MSGID_PasswordDIfferent,
        MSGID_ErrorFormattingDisk, MSGID_ProcessUnZipResponse, MSGID_FileComment, MSGID_ArchiveComment
    }

    /// <summary>Unpacking answers with the zip result codes.</summary>
    public static class UNZIPRESPONSE
    {
        public const CDZipNET.ZIPRESPONSE UZRESP_OK = CDZipNET.ZIPRESPONSE.ZRESP_OK;
    }

    public delegate void StatusHandler(string itemName, int percent, ref int cancel);

    public delegate void MessageHandler(MSGID msgId, uint mbType, int p1, int p2, ref string lpsz1, ref string lpsz2, ref int rc);

    public event StatusHandler UnZipMajorStatus;
    public event StatusHandler UnZipMinorStatus;
    public event MessageHandler UnZipMessageCallback;

    public bool UseEncodedBinary { get; set; }
    public int WaitSeconds { get; set; }
    public bool BackgroundProcessFlag { get; set; }
    public string DecryptCode { get; set; }
    public bool DecryptFlag { get; set; }
    public string Destination { get; set; }
    public string ZIPFile { get; set; }
    /// <summary>Names to take, with wildcards; names with spaces in quotes.</summary>
    public string Filespec { get; set; }
    public bool QuietFlag { get; set; }
    public bool OverwriteFlag { get; set; }
    public bool RecurseFlag { get; set; }
    public bool NoDirectoryItemsFlag { get; set; }
    public bool NoDirectoryNamesFlag { get; set; }
    public bool MajorStatusFlag { get; set; }
    public bool MinorStatusFlag { get; set; }
    public bool MessageCallbackFlag { get; set; }

    public CDZipNET.ZIPRESPONSE ErrorCode { get; private set; }
    public int ReturnCount { get; private set; }
    public string ReturnString { get; private set; }
    /// <summary>Name of the entry the last DUZACT_LIST reached; each LIST moves on by one.</summary>
    public string zi_FileName { get; private set; }

    private int _listIndex;

    /// <summary>Setting an action runs it at once.</summary>
    public DUZACTION ActionDZ
    {
        get => DUZACTION.DUZACT_NOTHING;
        set
        {
            ErrorCode = CDZipNET.ZIPRESPONSE.ZRESP_OK;
            ZipArchive archiv;
            try
            {
                archiv = ZipFile.OpenRead(ZIPFile);
            }
            catch (Exception e) when (e is IOException || e is InvalidDataException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                ErrorCode = e is InvalidDataException ? CDZipNET.ZIPRESPONSE.ZRESP_BAD_ARCHIVE : CDZipNET.ZIPRESPONSE.ZRESP_DLG_INVALID_ZIPFILE;
                Meldung(e is InvalidDataException ? MSGID.MSGID_ErrorReadingZIPFile : MSGID.MSGID_ErrorOpeningZIPFile, "");
                return;
            }

            using (archiv)
            {
                var eintraege = archiv.Entries;
                switch (value)
                {
                    case DUZACTION.DUZACT_COUNT:
                        ReturnCount = eintraege.Count;
                        break;
                    case DUZACTION.DUZACT_LIST:
                        zi_FileName = _listIndex < eintraege.Count ? eintraege[_listIndex++].FullName : "";
                        break;
                    case DUZACTION.DUZACT_GOSEARCH:
                        ReturnCount = eintraege.Count(Gewaehlt);
                        break;
                    case DUZACTION.DUZACT_ARCHIVE_COMMENT:
                    case DUZACTION.DUZACT_ARCHIVE_COMMENT_NOGUI:
                        ReturnString = ZipHilfe.LeseKommentar(ZIPFile);
                        if (value == DUZACTION.DUZACT_ARCHIVE_COMMENT) Meldung(MSGID.MSGID_ArchiveComment, ReturnString);
                        break;
                    case DUZACTION.DUZACT_UNZIP:
                        Entpacke(eintraege.Where(Gewaehlt).ToList());
                        break;
                }
            }
        }
    }

    private bool Gewaehlt(ZipArchiveEntry e)
    {
        return ZipHilfe.Teile(Filespec).Any(m => ZipHilfe.Passt(m, e.FullName));
    }

    private void Entpacke(List<ZipArchiveEntry> eintraege)
    {
        if (eintraege.Count == 0)
        {
            ErrorCode = CDZipNET.ZIPRESPONSE.ZRESP_SPECIFIED_FILES_NOT_FOUND;
            return;
        }

        try
        {
            for (var i = 0; i < eintraege.Count; i++)
            {
                var name = eintraege[i].FullName.Replace('\\', '/');
                var relativ = NoDirectoryNamesFlag ? Path.GetFileName(name.TrimEnd('/')) : name;
                var ziel = Path.Combine(Destination, relativ.Replace('/', Path.DirectorySeparatorChar));
                if (name.EndsWith("/"))
                {
                    if (!NoDirectoryNamesFlag) Directory.CreateDirectory(ziel);
                }
                else if (OverwriteFlag || !File.Exists(ziel))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(ziel));
                    eintraege[i].ExtractToFile(ziel, true);
                }

                if (Status(UnZipMinorStatus, MinorStatusFlag, name, 100) || Status(UnZipMajorStatus, MajorStatusFlag, name, (i + 1) * 100 / eintraege.Count))
                {
                    ErrorCode = CDZipNET.ZIPRESPONSE.ZRESP_USER_CANCELED_OPERATION;
                    return;
                }
            }
        }
        catch (InvalidDataException)
        {
            ErrorCode = CDZipNET.ZIPRESPONSE.ZRESP_BAD_ARCHIVE;
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
            ErrorCode = CDZipNET.ZIPRESPONSE.ZRESP_UNABLE_TO_CREATE_OUTPUTFILE;
        }

        if (ErrorCode != CDZipNET.ZIPRESPONSE.ZRESP_OK) Meldung(MSGID.MSGID_ProcessUnZipResponse, "");
    }

    /// <summary>Reports progress; true when the handler asks to cancel.</summary>
    private static bool Status(StatusHandler handler, bool flag, string name, int prozent)
    {
        int cancel = 0;
        if (flag) handler?.Invoke(name, prozent, ref cancel);
        return cancel != 0;
    }

    private void Meldung(MSGID id, string text)
    {
        if (!MessageCallbackFlag || UnZipMessageCallback == null) return;
        string s2 = "";
        int rc = 0;
        UnZipMessageCallback(id, 0, (int)ErrorCode, 0, ref text, ref s2, ref rc);
    }

    public void Dispose()
    {
    }
}
