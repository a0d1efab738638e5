// Stand-in for Word automation (Microsoft.Office.Interop.Word), a host program: Word can't be had
// here, so creating the Application fails as it does where Word isn't installed (COM "class not
// registered", 0x80040154). The other types only name what the callers reach through it.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    public enum WdMailMergeDestination { wdSendToNewDocument = 0, wdSendToPrinter = 1, wdSendToEmail = 2, wdSendToFax = 3 }

    public class Application
    {
        public Application()
        {
            throw new COMException("Klasse nicht registriert (Ausnahme von HRESULT: 0x80040154 (REGDB_E_CLASSNOTREG))", unchecked((int)0x80040154));
        }

        public bool Visible { get; set; }
        public Documents Documents { get; }
        public Selection Selection { get; }

        public void Activate()
        {
        }
    }

    public interface Documents
    {
        Document Open(string fileName);
        Document Add();
    }

    public interface Document
    {
        MailMerge MailMerge { get; }
        void Close(bool saveChanges);
    }

    public interface Selection
    {
        void WholeStory();
        void Copy();
        void Paste();
    }

    public interface MailMerge
    {
        WdMailMergeDestination Destination { get; set; }
        bool SuppressBlankLines { get; set; }
        MailMergeDataSource DataSource { get; }
        void Execute(bool pause);
        void OpenDataSource(string Name, int Format, bool ConfirmConversions, bool ReadOnly, bool LinkToSource,
            bool AddToRecentFiles, string PasswordDocument, string PasswordTemplate, bool Revert,
            string WritePasswordDocument, string WritePasswordTemplate, string Connection, string SQLStatement, int SubType);
    }

    public interface MailMergeDataSource
    {
        int FirstRecord { get; set; }
        int LastRecord { get; set; }
    }
}
