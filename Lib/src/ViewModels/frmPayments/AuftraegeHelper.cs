/*
 * Turns the selected payments of three payment sections into TransferInfo records for electronic
 * banking. The section list is positional: index 0 holds transfers backed by a SepaZahlung, index
 * 1 holds transfers backed by a Rechnung, and index 2 holds direct debits. Each method throws if
 * its section is missing. Within each Paymentgruppe only non-null, selected payments are used.
 * When collecting is on and a group has two or more of them, they become one combined record
 * carrying the group's selected total; otherwise each payment gets its own record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.Extensions;
using Lib.Model;
using Lib.ViewModels.frmZahlunsverkehr;

namespace Lib.ViewModels.frmPayments
{
	public class AuftraegeHelper
	{
		private readonly List<Paymentsection> _payments;
		/// <summary>
		/// When true, a group with more than one selected payment is merged into a single transfer
		/// or debit.
		/// </summary>
		private readonly bool _sammeln;
		public AuftraegeHelper(List<Paymentsection> payments, bool sammeln)
		{
			_payments = payments;
			_sammeln = sammeln;
		}

		[NotNull]
		public List<TransferInfo> GetUeberweisungen()
		{
			var erg = new List<TransferInfo>();
			// Section 0 results come before section 1 results, and both sections must exist even
			// if only one has selected payments.
			erg.AddRange(GetUeberweisungenMieter());
			erg.AddRange(GetUeberweisungenRechnungen());
			return erg;
		}

		[NotNull]
		private List<TransferInfo> GetUeberweisungenMieter()
		{
			var erg = new List<TransferInfo>();
			if (_payments == null) throw new NullReferenceException(@"_payments");
			if (_payments.Count == 0 || _payments[0] == null)throw new NullReferenceException(@"_payments.Count == 0 || _payments[0] == null");
			foreach (var gruppe in _payments[0].KontoPayments)
			{
				var payments = gruppe.Payments.Where(x => x != null && x.Ausgewählt).ToList();
				// A single selected payment always takes the per-payment path, so its purpose text
				// keeps the item type and due date instead of "Sammelbuchung".
				if (_sammeln && payments.Count > 1)
				{
					if (payments[0] == null) throw new NullReferenceException(@"payments[0]");
					// Recipient data comes from the first selected payment only; the other
					// payments in the group add just their amounts.
					var zahlung = payments[0].SepaZahlung;
					if (zahlung == null) throw new ApplicationException(@"Bei Überweisungen-Mieter, SepaZahlung ist null!");
					// The amount is the group's BetragGewählt, which sums the same non-null
					// selected payments, e.g. selected 100, 50 and 25 give one transfer of 175.
					var ti = new TransferInfo(payments)
					{
						Empfaenger = { Name = zahlung.Kontoinhaber, Iban = zahlung.Bankkonto.Iban, Bic = zahlung.Bankkonto.BicBerechnet},
						Verwendungszweck = zahlung.WohnungBezeichnung + @" Sammelbuchung",
						Betrag = gruppe.BetragGewählt
					};
					erg.Add(ti);
				}
				else
				{
					foreach (var payment in payments)
					{
						var zahlung = payment.SepaZahlung;
						if (zahlung == null) throw new ApplicationException(@"Bei Überweisungen-Mieter, SepaZahlung ist null!");
						// The purpose joins the apartment label, the open item's type text (empty
						// when OffenePosten is null) and the short due date.
						var ti = new TransferInfo(new List<Payment> { payment })
						{
							Empfaenger =
							{
								Name = zahlung.Kontoinhaber,
								Iban = zahlung.Bankkonto.Iban,
								Bic = zahlung.Bankkonto.BicBerechnet
							},
							Verwendungszweck = zahlung.WohnungBezeichnung + @" " + payment.OffenePosten?.EinnahmeartString() + @" " + payment.Fällig.ToShortDatum(),
							Betrag = payment.Betrag
						};
						erg.Add(ti);
					}
				}
			}
			return erg;
		}

		[NotNull]
		private List<TransferInfo> GetUeberweisungenRechnungen()
		{
			var erg = new List<TransferInfo>();
			// Section 1 holds invoice-backed payments, whose recipient data comes from the
			// Rechnung rather than from a SepaZahlung.
			if (_payments == null || _payments.Count < 2 || _payments[1] == null) throw new NullReferenceException(@"(_payments == null || _payments.Count < 2 || _payments[1] == null");
			foreach (var gruppe in _payments[1].KontoPayments)
			{
				var payments = gruppe.Payments.Where(x => x != null && x.Ausgewählt).ToList();
				if (_sammeln && payments.Count > 1)
				{
					if (payments[0] == null) throw new NullReferenceException(@"payments[0]");
					var rechnung = payments[0].Rechnung;
					if (rechnung == null) throw new NullReferenceException(@"payments[0].Rechnung");

					var ti = new TransferInfo(payments)
					{
						Empfaenger = { Name = rechnung.Kontoinhaber, Iban = rechnung.Iban, Bic = rechnung.BicBerechnet},
						Verwendungszweck = rechnung.Verwendungszweck1 + @" Sammelbuchung",
						Betrag = gruppe.BetragGewählt
					};
					erg.Add(ti);
				}
				else
				{
					foreach (var payment in payments.Where(x => x != null))
					{
						var rechnung = payment.Rechnung;
						if (rechnung == null) throw new NullReferenceException(@"payment.Rechnung");

						// Single invoice transfers join both purpose lines with a space, while the
						// combined transfer uses only the first line plus "Sammelbuchung".
						var ti = new TransferInfo(new List<Payment> { payment })
						{
							Empfaenger = { Name = rechnung.Kontoinhaber, Iban = rechnung.Iban, Bic = rechnung.BicBerechnet},
							Verwendungszweck = rechnung.Verwendungszweck1 + @" " + rechnung.Verwendungszweck2,
							Betrag = payment.Betrag
						};
						erg.Add(ti);
					}
				}
			}
			return erg;
		}

		[NotNull]
		public List<TransferInfo> GetLastschriften()
		{
			var erg = new List<TransferInfo>();
			// Direct debits require a third section.
			if (_payments == null || _payments.Count < 3 || _payments[2] == null) throw new NullReferenceException(@"_payments == null || _payments.Count < 3 || _payments[2] == null");

			foreach (var gruppe in _payments[2].KontoPayments)
			{
				var payments = gruppe.Payments.Where(x => x != null && x.Ausgewählt).ToList();
				if (_sammeln && payments.Count > 1)
				{
					// The payment with the earliest due date supplies the mandate, the recipient
					// and the execution date for the whole combined debit.
					var payment = payments.OrderBy(y => y?.Fällig).FirstOrDefault();
					if (payment == null) throw new NullReferenceException(@"payment");

					if (payment.SepaZahlung == null) throw new ApplicationException(@"Bei Lastschrift ist SepaZahlung == null!");
					var zahlung = payment.SepaZahlung;
					if (zahlung.SepaMandat == null) throw new NullReferenceException(@"zahlung.SepaMandat");
					var mandat = zahlung.SepaMandat;
					// A mandate already used for a debit gives Lastschrift, otherwise
					// Basislastschrift; the per-payment branch below applies the same rule.
					var ti = new TransferInfo(payments)
					{
						Empfaenger = GetEmpfaenger(zahlung),
						Verwendungszweck = zahlung.WohnungBezeichnung + @" Sammelbuchung",
						Betrag = gruppe.BetragGewählt,
						Ausführungsdatum = payment.Fällig,
						SequenzTyp = mandat.IsUsedForDebit ? SequenceType.Lastschrift : SequenceType.Basislastschrift,
						DauerPnDrucken = GetSammelPrenotifikation(payments)
					};
					erg.Add(ti);
				}
				else
				{
					foreach (var payment in payments.Where(x => x != null))
					{
						if (payment.SepaZahlung == null) throw new ApplicationException(@"payment.SepaZahlung2");
						var zahlung = payment.SepaZahlung;
						if (zahlung.SepaMandat == null) throw new ApplicationException(@"zahlung.SepaMandat2");
						var mandat = zahlung.SepaMandat;
						var ti = new TransferInfo(new List<Payment> { payment })
						{
							Empfaenger = GetEmpfaenger(payment.SepaZahlung),
							Verwendungszweck = zahlung.WohnungBezeichnung + @" " + payment.OffenePosten?.EinnahmeartString() + @" " + payment.Fällig.ToShortDatum(),
							Betrag = payment.Betrag,
							Ausführungsdatum = payment.Fällig,
							SequenzTyp = mandat.IsUsedForDebit ? SequenceType.Lastschrift : SequenceType.Basislastschrift,
							DauerPnDrucken = GetPrenotifikation(payment)
						};
						erg.Add(ti);
					}
				}
			}
			return erg;
		}

		/// <summary>
		/// Builds the debtor from the payment's account holder, its bank account and its mandate;
		/// the signing date falls back to GültigAb, then to DateTime's default when both are
		/// missing.
		/// </summary>
		[NotNull]
		private Empfaenger GetEmpfaenger([NotNull]SepaZahlung zahlung)
		{
			if (zahlung.SepaMandat == null) throw new NullReferenceException("zahlung.SepaMandat");
			var mandat = zahlung.SepaMandat;
			var erg = new Empfaenger
			{
				Name = zahlung.Kontoinhaber,
				Iban = zahlung.Bankkonto.Iban,
				Bic = zahlung.Bankkonto.BicBerechnet,
				MandatNr = mandat.Referenznummer,
				MandatUnterschriebenAm = mandat.UnterschriebenAm ?? mandat.GültigAb ?? default
			};
			return erg;
		}

		/// <summary>
		/// If the selected payments disagree on Prenotifikation the result is false; otherwise the
		/// shared value is mapped, e.g. JaDauer on all gives true, while a mix of JaDauer and
		/// JaEinmal gives false.
		/// </summary>
		private bool? GetSammelPrenotifikation([NotNull]List<Payment> payments)
		{
			if (payments.Select(x => x?.Prenotifikation).Distinct().Count() > 1) return false;
			// Only reached once the mixed-value check has passed; callers pass two or more
			// payments.
			if (payments.Count == 0 || payments[0] == null) throw new NullReferenceException(@"payments.Count == 0 || payments[0] == null");
			return GetPrenotifikation(payments[0]);
		}

		/// <summary>
		/// Maps JaDauer to true, JaEinmal to false and any other value to null; the result is
		/// stored as DauerPnDrucken.
		/// </summary>
		private bool? GetPrenotifikation([NotNull]Payment payment)
		{
			switch (payment.Prenotifikation)
			{
				case PrenotifikationTypen.JaDauer: return true;
				case PrenotifikationTypen.JaEinmal: return false;
				default: return null;
			}
		}
	}
}
