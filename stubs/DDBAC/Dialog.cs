// Stand-in for the banking component's dialog with a bank's server (DDBAC.Net.BACDialog and
// what it needs), a plain stand-in: no bank server can be reached here, so every order ends
// unsuccessful with an error message, as when the connection fails.
using System;

namespace DDBAC.Net
{
    public class BACException : Exception
    {
        public BACException(string message) : base(message)
        {
        }
    }

    public static class BACBanking
    {
        private static string _productName;
        private static string _productVersion;

        /// <summary>Ticket for dialogs, when the program keeps one; null otherwise.</summary>
        public static BACTicket Ticket { get; set; }

        /// <summary>The product registration that a bank's server expects in each dialog.</summary>
        public static void SetProductNameAndVersion(string productName, string productVersion)
        {
            _productName = productName;
            _productVersion = productVersion;
        }
    }

    public class BACTicket
    {
    }

    /// <summary>
    /// The bank's answer when a dialog begins, which may carry new access data for the contact.
    /// The stand-in dialog never begins one, so none is made.
    /// </summary>
    public class BACBeginDialogResult
    {
        private BACBeginDialogResult()
        {
        }

        public bool MustChangeContactData()
        {
            return false;
        }

        public void NewUserID()
        {
        }

        public void NewCustomerID()
        {
        }

        public void NewLoginName()
        {
        }
    }

    public class BACDialog
    {
        private readonly BACContact _contact;

        public BACDialog(BACContact contact, object callback, IBACSecurity security, BACTicket ticket)
        {
            _contact = contact;
        }

        public IntPtr ParentHandle { get; set; }

        /// <summary>Answer of the bank when the dialog began; null while no dialog began.</summary>
        public BACBeginDialogResult BeginDialogResult { get; private set; }

        public bool WasLastTransactionSuccessful { get; private set; }

        /// <summary>Sends one order to the bank and waits for its answer.</summary>
        public void ExecuteTransaction(BACTransactionBase order)
        {
            WasLastTransactionSuccessful = false;
            order.ErrorMessage = "Keine Verbindung zum Bankserver von '" + (_contact?.CustomerSystemID ?? "") + "': in dieser Umgebung ist kein Homebanking möglich.";
        }
    }

    /// <summary>An order for the bank.</summary>
    public abstract class BACTransactionBase
    {
        protected BACTransactionBase(BACAccount account)
        {
            Account = account;
        }

        public BACAccount Account { get; }
        public BACAccount OrderingAccount { get; private set; }

        /// <summary>The bank's error text for this order; empty while none came.</summary>
        public string ErrorMessage { get; internal set; } = "";

        public void InsertOrderingAccount(BACAccount account)
        {
            OrderingAccount = account;
        }
    }
}
