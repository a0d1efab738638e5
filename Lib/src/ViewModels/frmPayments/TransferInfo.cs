/*
 * Bundles the payments behind one transfer or direct debit with the data still to be filled in:
 * recipient, amount, purpose, execution date, sequence type and pre-notification printing. The
 * first payment stands for the whole batch: it supplies the bank account, the type label, the
 * apartment and the starting mandate. The constructor requires that first entry to exist and to
 * come from either a SEPA payment or an invoice.
 */
using Lib.Annotations;
using Lib.Enums;
using Lib.Model;
using System;
using System.Collections.Generic;

namespace Lib.ViewModels.frmPayments
{
    public class TransferInfo
    {
        public TransferInfo([NotNull] List<Payment> payments)
        {
            Empfaenger = new Empfaenger();
            Payments = payments;
            // An empty list fails at the index itself; a null first entry is turned into an
            // explicit exception.
            _payment = payments[0] ?? throw new NullReferenceException("payments[0] == null");

            if (_payment.SepaZahlung == null && _payment.Rechnung == null) throw new ApplicationException("Bei nicht Rechnung ist SepaZahlung == null!");
            // Starts out as the first payment's mandate (null for invoices) but can be replaced
            // later through the setter.
            SepaMandat = _payment.SepaZahlung?.SepaMandat;
        }

        [NotNull] public Empfaenger Empfaenger;
        [NotNull] private readonly Payment _payment;
        [NotNull] public List<Payment> Payments { get; }

        public Bankkonto Bankkonto => _payment.Bankkonto;
        public SepaMandat SepaMandat { get; set; }
        public double Betrag { get; set; }
        public string Verwendungszweck { get; set; }
        public DateTime Ausführungsdatum { get; set; }
        public int SequenzTyp { get; set; }
        public bool? DauerPnDrucken { get; set; }

        public string Typ => EnumHelper.GetDescription(_payment.PaymentTyp);

        public string WohnungBezeichnung
        {
            get
            {
                // Supplier transfers have no apartment, so they show an empty string rather than
                // null.
                if (_payment.PaymentTyp == PaymentTyp.ÜberweisungLieferant) return string.Empty;

                return _payment.SepaZahlung?.WohnungBezeichnung;
            }
        }

        public override string ToString()
        {
            // Gives the amount followed by the recipient's own ToString, for example "150 " plus
            // the recipient text.
            return $"{Betrag} {Empfaenger}";
        }
    }
}
