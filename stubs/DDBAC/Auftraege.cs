// Stand-in for the banking component's account orders (DDBAC.Net.FinTS: balance and statement
// requests). They hold what is asked and, after a successful dialog, the bank's answer; the
// stand-in dialog never succeeds, so no answer comes.
using System;
using System.Collections;
using System.Collections.Generic;
using DDBAC.Net.Swift;

namespace DDBAC.Net.FinTS
{
    public class BACBalance
    {
        /// <summary>"C" credit, "D" debit.</summary>
        public string DebitCreditFlag { get; set; }
        public decimal AmountValue { get; set; }
    }

    /// <summary>Balance request ("Saldenabfrage"); enumerates the balances the bank sent.</summary>
    public class AcctBal : BACTransactionBase, IEnumerable<AcctBal.Response>
    {
        public class Response
        {
            public BACBalance Current_ValutaBal { get; set; }
        }

        private readonly List<Response> _responses = new List<Response>();

        public AcctBal(BACAccount account) : base(account)
        {
        }

        /// <summary>true: all accounts of the contact, false: only the ordering account.</summary>
        public bool All_Acct { get; set; }

        public IEnumerator<Response> GetEnumerator() => _responses.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Request of the statement lines of a period ("Kontoumsätze Zeitraum").</summary>
    public class AcctMvmtsSpecifiedPeriod : BACTransactionBase
    {
        public class Response
        {
            public BACSwiftStatement BookedTrans { get; set; }
        }

        public AcctMvmtsSpecifiedPeriod(BACAccount account) : base(account)
        {
        }

        public bool All_Acct { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        /// <summary>The bank's answer; null while none came.</summary>
        public Response getResponse { get; internal set; }
    }
}
