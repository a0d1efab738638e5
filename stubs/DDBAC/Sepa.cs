// Stand-in for the banking component's SEPA orders (DDBAC.Net.BACSepaMessage and the orders in
// DDBAC.Net.FinTS.SEPA): they hold the payment message that a dialog sends to the bank.
using System;
using System.Collections.Generic;

namespace DDBAC.Net
{
    public class BACAmount
    {
        public decimal Value { get; set; }
        public string Currency { get; set; }
    }

    public class BACSepaOrder
    {
        public decimal Amount { get; set; }
        public string CurrencyCode { get; set; }
        public string Purpose { get; set; }
        public BACAccount ToAccount { get; set; }
        public string MandateId { get; set; }
        public DateTime MandateDate { get; set; }
        public string CreditorId { get; set; }
        /// <summary>Mandate amended.</summary>
        public bool AmdmntInd { get; set; }
        public string EndToEndId { get; set; }
    }

    public class BACSepaOrders : List<BACSepaOrder>
    {
        /// <summary>Adds a new, empty order and gives it back.</summary>
        public BACSepaOrder Add()
        {
            var order = new BACSepaOrder();
            Add(order);
            return order;
        }
    }

    /// <summary>The SEPA payment message (pain) of an order.</summary>
    public class BACSepaMessage
    {
        public BACAccount FromAccount { get; set; }
        /// <summary>Batch booking: one entry on the statement for all orders.</summary>
        public bool BtchBookg { get; set; }
        /// <summary>Sequence of a direct debit: FRST, RCUR, OOFF or FNAL.</summary>
        public string DirDebType { get; set; }
        public DateTime ExecutionDate { get; set; }
        public BACSepaOrders Orders { get; } = new BACSepaOrders();
    }
}

namespace DDBAC.Net.FinTS.SEPA
{
    public abstract class BACSepaTransaction : BACTransactionBase
    {
        protected BACSepaTransaction(BACAccount account) : base(account)
        {
        }

        public BACSepaMessage SEPAPainMessage { get; } = new BACSepaMessage();
    }

    /// <summary>Single credit transfer.</summary>
    public class SEPASingRemitt : BACSepaTransaction
    {
        public SEPASingRemitt(BACAccount account) : base(account)
        {
        }
    }

    /// <summary>Batch credit transfer.</summary>
    public class SEPAMultRemitt : BACSepaTransaction
    {
        public SEPAMultRemitt(BACAccount account) : base(account)
        {
        }

        public bool SingleBooking_Desired { get; set; }
        /// <summary>Control sum of all orders.</summary>
        public BACAmount TotalsField { get; } = new BACAmount();
    }

    /// <summary>Single direct debit with an execution date.</summary>
    public class SubmitPostdatedSEPASingDirDeb : BACSepaTransaction
    {
        public SubmitPostdatedSEPASingDirDeb(BACAccount account) : base(account)
        {
        }
    }

    /// <summary>Batch direct debit with an execution date.</summary>
    public class SubmitPostdatedSEPAMultDirDeb : BACSepaTransaction
    {
        public SubmitPostdatedSEPAMultDirDeb(BACAccount account) : base(account)
        {
        }

        public bool SingBooking_Desired { get; set; }
        public BACAmount TotalsField { get; } = new BACAmount();

        /// <summary>The bank's parameters for this order, read from its bank parameter segment.</summary>
        public class Parameter
        {
            /// <summary>Code of the bank parameter segment for batch direct debits.</summary>
            public const string HBCICode = "HIDMES";

            public class Param
            {
                /// <summary>Lead times in days for FNAL/RCUR debits.</summary>
                public int? Min_LeadTime_FNALRCUR { get; set; }
                public int? Max_LeadTime_FNALRCUR { get; set; }
            }

            /// <summary>Null without a segment; the segment's first two data elements are the min and max lead time.</summary>
            public Parameter(BACBPDSegment segment)
            {
                if (segment == null) return;
                SubmitPostdatedSEPAMultDirDeb_Param = new Param
                {
                    Min_LeadTime_FNALRCUR = Zahl(segment.DataElements, 0),
                    Max_LeadTime_FNALRCUR = Zahl(segment.DataElements, 1)
                };
            }

            public Param SubmitPostdatedSEPAMultDirDeb_Param { get; }

            private static int? Zahl(string[] werte, int i)
            {
                return i < werte.Length && int.TryParse(werte[i], out var n) ? n : (int?)null;
            }
        }
    }
}
