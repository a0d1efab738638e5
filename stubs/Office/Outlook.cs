// Stand-in for Outlook automation (Microsoft.Office.Interop.Outlook), a host program: only the
// interfaces that the callers use on the Outlook object they create through COM themselves.
namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Only the contacts folder is named here, with Outlook's value 10; Outlook's own enum also
    /// names the other default folders.
    /// </summary>
    public enum OlDefaultFolders { olFolderContacts = 10 }

    public interface Application
    {
        NameSpace GetNamespace(string type);
    }

    public interface NameSpace
    {
        MAPIFolder GetDefaultFolder(OlDefaultFolders folder);
    }

    public interface MAPIFolder
    {
        Items Items { get; }
    }

    public interface Items
    {
        int Count { get; }
        object this[object index] { get; }
    }

    public interface ContactItem
    {
        string MailingAddress { get; }
        string HomeAddress { get; }
        string CompanyName { get; }
        string FirstName { get; }
        string LastName { get; }
        string HomeAddressStreet { get; }
        string HomeAddressPostalCode { get; }
        string HomeAddressCity { get; }
        string HomeTelephoneNumber { get; }
        string HomeFaxNumber { get; }
        string BusinessAddressStreet { get; }
        string BusinessAddressPostalCode { get; }
        string BusinessAddressCity { get; }
        string BusinessTelephoneNumber { get; }
        string BusinessFaxNumber { get; }
        string MobileTelephoneNumber { get; }
        string Email1Address { get; }
    }
}
