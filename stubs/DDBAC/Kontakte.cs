// Stand-in for the banking component's contacts and accounts (DDBAC.Net.BACContacts, BACContact,
// BACAccount). The contacts are set up in the component's own contact store on a machine with
// home banking; that store isn't here, so Populate() finds no contact. Bank parameter data come
// from a bank's server in a dialog, which the stand-in never reaches.
using System;
using System.Collections.Generic;

namespace DDBAC.Net
{
    /// <summary>Proof of a contact's authentication (PIN/TAN), handed to a dialog.</summary>
    public interface IBACSecurity
    {
    }

    public class BACContacts : List<BACContact>
    {
        /// <summary>Reads the contacts of this machine.</summary>
        public void Populate()
        {
            Clear();
        }
    }

    public class BACContact
    {
        public string CustomerSystemID { get; set; }

        public List<BACAccount> Accounts { get; } = new List<BACAccount>();

        /// <summary>Asks the user for the contact's PIN; without a PIN dialog here it gives null, as when the user cancels.</summary>
        public IBACSecurity AuthenticateUI()
        {
            return AuthenticateUI(IntPtr.Zero);
        }

        public IBACSecurity AuthenticateUI(IntPtr parentHandle)
        {
            return null;
        }
    }

    public class BACAccount
    {
        public string IBAN { get; set; }
        public string BIC { get; set; }
        public string SepaName { get; set; }
        public string NameEins { get; set; }
        public BACContact Contact { get; internal set; }

        /// <summary>Newest bank parameter segment of this code for the account's bank; null without bank parameter data.</summary>
        public BACBPDSegment FindOptimalBPDSegment(string hbciCode)
        {
            return null;
        }
    }

    /// <summary>One segment of a bank's parameter data: its code and its data elements.</summary>
    public class BACBPDSegment
    {
        public string Code { get; set; }
        public string[] DataElements { get; set; } = new string[0];
    }
}
