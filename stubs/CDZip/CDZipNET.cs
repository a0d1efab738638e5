// Stand-in for the zip component's CDZipNET (writes zip archives), handing on to
// System.IO.Compression. That library has no zip encryption: EncryptFlag/EncryptCode are kept but
// the archive is written unencrypted. Flags that change nothing here are plain properties.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

public class CDZipNET : IDisposable
{
    public enum DZACTION { DZACT_NOTHING = 0, DZACT_ZIP = 1 }

    public enum ZIPSUBOPTION { ZOPT_None = 0, ZOPT_RememberFolders = 1 }

    public enum MSGID
    {
        MSGID_AccessLogicalDrive, MSGID_ErrorOpeningZIPFile, MSGID_ErrorReadingZIPFile, MSGID_ErrorWritingZIPFile,
        MSGID_SourceAndDestinationDrivesSame, MSGID_ErrorFormattingDisk, MSGID_ProcessZipResponse
    }

    public enum ZIPRESPONSE
    {
        ZRESP_OK = 0, ZRESP_ALREADY_ACTIVE, ZRESP_BAD_ARCHIVE, ZRESP_DLG_INVALID_ZIPFILE, ZRESP_INSUFFICIENTMEM,
        ZRESP_INTERNAL_ERROR, ZRESP_INVALID_BUFFER, ZRESP_INVALID_COMMENT, ZRESP_INVALID_FILE, ZRESP_MEMO_ABORTED,
        ZRESP_READ_ERRORSWAPFILE, ZRESP_READING_FILES, ZRESP_REBUILD_CANCELLED, ZRESP_SPECIFIED_FILES_NOT_FOUND,
        ZRESP_UNABLE_TO_CREATE_DEST_ZIP, ZRESP_UNABLE_TO_CREATE_OUTPUTFILE, ZRESP_USAGE_SPECIFIED,
        ZRESP_USER_CANCELED_OPERATION, ZRESP_USER_CANCELED_REBUILD, ZRESP_USER_CANCELED_SPANNING,
        ZRESP_VOLUME_SIZINGS_INVALID, ZRESP_VOLUME_TYPE_INVALID_FOR_OPERATION
    }

    public delegate void StatusHandler(string itemName, int percent, ref int cancel);

    public delegate void MessageHandler(MSGID msgId, uint mbType, int p1, int p2, ref string lpsz1, ref string lpsz2, ref int rc);

    public event StatusHandler ZipMajorStatus;
    public event StatusHandler ZipMinorStatus;
    public event MessageHandler ZipMessageCallback;

    public bool BackgroundProcessFlag { get; set; }
    public bool UseEncodedBinary { get; set; }
    public int WaitSeconds { get; set; }
    public bool AddCommentFlag { get; set; }
    public string Comment { get; set; }
    public bool AfterDateFlag { get; set; }
    public bool ConvertLFToCRLFFlag { get; set; }
    public bool DeleteOriginalFlag { get; set; }
    public bool DiagnosticFlag { get; set; }
    public bool DontCompressTheseSuffixesFlag { get; set; }
    public bool DosifyFlag { get; set; }
    public bool EncryptFlag { get; set; }
    public string EncryptCode { get; set; }
    public bool ExcludeFollowingFlag { get; set; }
    public bool GrowExistingFlag { get; set; }
    public bool IncludeOnlyFollowingFlag { get; set; }
    public bool IncludeVolumeFlag { get; set; }
    /// <summary>Items to pack, each "folder\pattern", names with spaces in quotes.</summary>
    public string ItemList { get; set; }
    public ZIPSUBOPTION ZipSubOptions { get; set; }
    public bool NoDirectoryEntriesFlag { get; set; }
    public bool NoDirectoryNamesFlag { get; set; }
    public bool OldAsLatestFlag { get; set; }
    public bool QuietFlag { get; set; }
    public bool RecurseFlag { get; set; }
    public bool LargeZIPFilesFlag { get; set; }
    public string ZIPFile { get; set; }
    public string ZIPString { get; set; }
    public object MemoryBlock { get; set; }
    public int MemoryBlockSize { get; set; }
    public bool MajorStatusFlag { get; set; }
    public bool MinorStatusFlag { get; set; }
    public bool MessageCallbackFlag { get; set; }
    public bool RenameCallbackFlag { get; set; }
    /// <summary>0 stores without compression, any other value compresses.</summary>
    public int CompressionFactor { get; set; }

    public ZIPRESPONSE ErrorCode { get; private set; }

    /// <summary>Setting an action runs it at once.</summary>
    public DZACTION ActionDZ
    {
        get => DZACTION.DZACT_NOTHING;
        set
        {
            ErrorCode = ZIPRESPONSE.ZRESP_OK;
            if (value == DZACTION.DZACT_ZIP) Packe();
        }
    }

    private void Packe()
    {
        // (full path of the file or folder, name in the archive)
        var eintraege = new List<KeyValuePair<string, string>>();
        foreach (var item in ZipHilfe.Teile(ItemList))
        {
            var pfad = item.Replace('\\', Path.DirectorySeparatorChar);
            var ordner = Path.GetDirectoryName(pfad);
            if (string.IsNullOrEmpty(ordner)) ordner = ".";
            if (Directory.Exists(ordner)) Sammle(ordner, "", Path.GetFileName(pfad), eintraege);
        }

        if (eintraege.Count == 0)
        {
            ErrorCode = ZIPRESPONSE.ZRESP_SPECIFIED_FILES_NOT_FOUND;
            return;
        }

        var level = CompressionFactor == 0 ? CompressionLevel.NoCompression : CompressionLevel.Optimal;
        var erweitern = GrowExistingFlag && File.Exists(ZIPFile);
        try
        {
            if (!erweitern && File.Exists(ZIPFile)) File.Delete(ZIPFile);
            using (var archiv = ZipFile.Open(ZIPFile, erweitern ? ZipArchiveMode.Update : ZipArchiveMode.Create))
            {
                for (var i = 0; i < eintraege.Count && ErrorCode == ZIPRESPONSE.ZRESP_OK; i++)
                {
                    var name = eintraege[i].Value;
                    try
                    {
                        if (name.EndsWith("/")) archiv.CreateEntry(name);
                        else archiv.CreateEntryFromFile(eintraege[i].Key, name, level);
                    }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                    {
                        ErrorCode = ZIPRESPONSE.ZRESP_READING_FILES;
                    }

                    if (Status(ZipMinorStatus, MinorStatusFlag, name, 100) || Status(ZipMajorStatus, MajorStatusFlag, name, (i + 1) * 100 / eintraege.Count))
                    {
                        ErrorCode = ZIPRESPONSE.ZRESP_USER_CANCELED_OPERATION;
                    }
                }
            }
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
        {
            ErrorCode = ZIPRESPONSE.ZRESP_UNABLE_TO_CREATE_DEST_ZIP;
        }

        if (ErrorCode != ZIPRESPONSE.ZRESP_OK)
        {
            if (!erweitern && File.Exists(ZIPFile)) File.Delete(ZIPFile); // kein halbes Archiv zurücklassen
            if (ErrorCode != ZIPRESPONSE.ZRESP_USER_CANCELED_OPERATION) Meldung(MSGID.MSGID_ProcessZipResponse);
            return;
        }

        if (AddCommentFlag) ZipHilfe.SchreibeKommentar(ZIPFile, Comment);
        if (DeleteOriginalFlag)
        {
            foreach (var e in eintraege)
            {
                if (File.Exists(e.Key)) File.Delete(e.Key);
            }
        }
    }

    private void Sammle(string ordner, string relativ, string muster, List<KeyValuePair<string, string>> eintraege)
    {
        var mitOrdnern = ZipSubOptions == ZIPSUBOPTION.ZOPT_RememberFolders && !NoDirectoryNamesFlag;
        foreach (var datei in Directory.GetFiles(ordner))
        {
            var name = Path.GetFileName(datei);
            if (ZipHilfe.Passt(muster, name))
            {
                eintraege.Add(new KeyValuePair<string, string>(datei, mitOrdnern ? relativ + name : name));
            }
        }

        if (!RecurseFlag) return;
        foreach (var unter in Directory.GetDirectories(ordner))
        {
            var rel = relativ + Path.GetFileName(unter) + "/";
            if (mitOrdnern && !NoDirectoryEntriesFlag) eintraege.Add(new KeyValuePair<string, string>(unter, rel));
            Sammle(unter, rel, muster, eintraege);
        }
    }

    /// <summary>Reports progress; true when the handler asks to cancel.</summary>
    private static bool Status(StatusHandler handler, bool flag, string name, int prozent)
    {
        int cancel = 0;
        if (flag) handler?.Invoke(name, prozent, ref cancel);
        return cancel != 0;
    }

    private void Meldung(MSGID id)
    {
        if (!MessageCallbackFlag || ZipMessageCallback == null) return;
        string s1 = ZIPFile, s2 = "";
        int rc = 0;
        ZipMessageCallback(id, 0, (int)ErrorCode, 0, ref s1, ref s2, ref rc);
    }

    public void Dispose()
    {
    }
}
