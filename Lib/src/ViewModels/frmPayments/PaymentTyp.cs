/*
 * Payment kinds 0 to 2, each described: transfers to tenants or owners, transfers to suppliers,
 * direct debits.
 */
using System.ComponentModel;

namespace Lib.ViewModels.frmPayments
{
    public enum PaymentTyp
    {
        [Description("Überweisungen an Mieter / Eigentümer")]
        ÜberweisungPerson,

        [Description("Überweisungen an Lieferanten")]
        ÜberweisungLieferant,

        [Description("Lastschriften von Mietern / Eigentümern")]
        Lastschrift
    }
}
