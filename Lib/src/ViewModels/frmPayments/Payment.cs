/*
 * Represents one payable or collectible item, backed by an OffenePosten, a Rechnung or a
 * SepaZahlung and booked against a Bankkonto. Selection and due-date changes are validated only
 * once Constructed is set, so initial values load without prompts or database writes. An accepted
 * due date recomputes the e-banking block reason, which sets Hinweis and through it the green or
 * red flags. Selection changes are saved to the OffenePosten or the Rechnung, bracketed by static
 * events shared by all instances.
 */
using System;
using System.ComponentModel;
using Lib.Annotations;
using Lib.Events;
using Lib.Manager;
using Lib.Model;
using Lib.Tasks;
using Lib.ViewModels.frmZahlunsverkehr;

namespace Lib.ViewModels.frmPayments
{
	public class Payment : BaseViewModel
	{
		public Payment([NotNull]Bankkonto bankkonto, double betrag, string art)
		{
			Bankkonto = bankkonto;
			Betrag = betrag;
			Art = art;
		}

		public double Betrag { get; }
		public string Art { get; }

		[DisplayName(@"X")]
		public bool Ausgewählt
		{
			get => _ausgewählt;
			set
			{
				// After construction, selecting an item that is not SEPA-capable raises
				// ExceptionAusgeben and leaves it unselected; deselecting is never blocked.
				if (value == _ausgewählt) return;
				if (Constructed && value && !IstSepaFähig)
				{
					ExceptionAusgeben?.Invoke(this, new FrageEventArgs("Aufgrund fehlender Daten kann diese Zahlung nicht elektronisch verarbeitet werden. Bitte prüfen sie die Stammdaten.", "Betrag wählen", false));
					return;
				}
				_ausgewählt = value;
				OnPropertyChanged(nameof(Ausgewählt));
				// Only after construction does a change raise AusgewähltChanged and save the
				// selection flag.
				if (Constructed)
				{
					AusgewähltChanged?.Invoke(this, EventArgs.Empty);
					Speichern();
				}
			}
		}

		public DateTime Fällig
		{
			get => _fällig;
			set
			{
				if (value.Equals(_fällig)) return;
				// A non-empty hint rejects the date and keeps the old one; without a SepaZahlung
				// the hint is empty and every date is accepted.
				if (Constructed)
				{
					var hinweis = GetDatumHinweis(value);
					if(!string.IsNullOrEmpty(hinweis))
					{
						ExceptionAusgeben?.Invoke(this, new FrageEventArgs(hinweis, "Ungültiges Fälligkeitsdatum", false));
						return;
					}
				}
				_fällig = value;
				OnPropertyChanged(nameof(Fällig));
				// RefreshData runs on every accepted change, even before construction, so the
				// status text follows the initial date.
				RefreshData();
			}
		}

		public string Hinweis
		{
			get => _hinweis;
			private set
			{
				if (value == _hinweis) return;
				_hinweis = value;
				OnPropertyChanged(nameof(Hinweis));
				HinweisChanged();
			}
		}

		[DisplayName(@"Prenotification drucken")]
		public PrenotifikationTypen Prenotifikation { get; set; }
		[Browsable(false)]
		public bool Constructed { get; set; }
		[Browsable(false)]
		public bool PrenotifikationVisible => PaymentTyp == PaymentTyp.Lastschrift;
		
		[Browsable(false)]
		public bool ShouldRed
		{
			get => _shouldRed;
			set
			{
				if (value == _shouldRed) return;
				_shouldRed = value;
				OnPropertyChanged(nameof(ShouldRed));
			}
		}

		[Browsable(false)]
		public bool ShouldGreen
		{
			get => _shouldGreen;
			set
			{
				if (value == _shouldGreen) return;
				_shouldGreen = value;
				OnPropertyChanged(nameof(ShouldGreen));
			}
		}

		[Browsable(false)]
		public bool IsExpanded { get; set; }
		[Browsable(false)]
		public OffenePosten OffenePosten { get; set; }
		[Browsable(false)]
		public Rechnung Rechnung { get; set; }

		[Browsable(false)]
		public bool IstSepaFähig => Rechnung == null ? SepaZahlung?.Bankkonto?.IstSepaFähig ?? false : Rechnung.IstSepaFähig;

		[Browsable(false)]
		public bool EbankingIstPossible
		{
			get => _ebankingIstPossible;
			set
			{
				if (value == _ebankingIstPossible) return;
				_ebankingIstPossible = value;
				OnPropertyChanged(nameof(EbankingIstPossible));
			}
		}

        [Browsable(false)]
		[CanBeNull]
        public SepaZahlung SepaZahlung { get; set; }

        [Browsable(false)]
		[NotNull]
		public Bankkonto Bankkonto { get; set; }

		/// <summary>
		/// These handlers are static, so one subscriber receives events from every Payment
		/// instance.
		/// </summary>
		public static EventHandler<EventArgs> AusgewähltChanged;
		public static EventHandler<FrageEventArgs> ExceptionAusgeben;
        public static EventHandler<EventArgs> SpeichernAnfang;
        public static EventHandler<EventArgs> SpeichernEnde;

        private DateTime _fällig;
		private bool _ausgewählt;
		private string _hinweis;
		private bool _shouldRed;
		private bool _shouldGreen;
		private bool _ebankingIstPossible;

        public string GetDatumHinweis(DateTime fällig)
		{
			return SepaZahlung != null ? SepaZahlung.GetDatumHinweis(fällig, Bankkonto) : "";
		}

        [Browsable(false)]
		public PaymentTyp PaymentTyp { get; set; }

        /// <summary>
        /// A null reason means e-banking is possible; for direct debits the null hint becomes
        /// "Einreichung ist möglich", which HinweisChanged turns green.
        /// </summary>
        private void RefreshData()
		{
			var grund = EbankingSperrgrund();
			EbankingIstPossible = grund == null;
			Hinweis = grund;
			if (PaymentTyp == PaymentTyp.Lastschrift && grund == null)
			{
				Hinweis = @"Einreichung ist möglich";
			}
		}

		private string EbankingSperrgrund()
		{
			// The own account's SEPA capability is checked before any type-specific reason; other
			// payment types yield null.
			if (!Bankkonto.IstSepaFähig) return @"Bankkonto ist nicht SEPA fähig!";
			switch (PaymentTyp)
			{
				case PaymentTyp.ÜberweisungLieferant:
				{
					return Rechnung?.EbankingSperrgrund;
				}
				case PaymentTyp.ÜberweisungPerson:
				{
					return SepaZahlung?.EbankingSperrgrund;
				}
				case PaymentTyp.Lastschrift:
				{
					return LastschriftSperrgrund();
				}
			}
			return null;
		}

		/// <summary>
		/// Checks run in order and the first failure wins: the SepaZahlung's own reason, an empty
		/// creditor ID, a creditor ID different from the mandate's, the submission window, and last
		/// the mandate's check of the due date.
		/// </summary>
		private string LastschriftSperrgrund()
		{
			if (SepaZahlung == null) throw new NullReferenceException("SepaZahlung");
			var x = SepaZahlung.LastschriftSperrgrund;
			if (!string.IsNullOrEmpty(x)) return x;
			if (string.IsNullOrWhiteSpace(Bankkonto.GläubigerId)) return @"Gläubiger ID ist leer";
			if (Bankkonto.GläubigerId != SepaZahlung?.SepaMandat?.GläubigerId) return @"Gläubiger-ID des Bankkontos ist anders";
			// A positive result means the latest submission day has passed, a negative one that it
			// is too early, and zero that today fits Banktage and BanktageMax.
			var differenz = Sepahelper.EinreichungLastschriftOk(DateTime.Today, Fällig, Bankkonto.Banktage, Bankkonto.BanktageMax);
			if (differenz > 0) return @"Der späteste Einreichungstermin kann nicht mehr erreicht werden";
			if (differenz < 0) return @"Der Einreichungstermin ist zu früh";
			return SepaZahlung?.SepaMandat?.IstFälligkeitsdatumValid(Fällig);
        }

		/// <summary>
		/// Gibt true zurück wenn Einreichung am aktuellen Tag möglich ist.
		/// </summary>
		public bool EinreichungsfristOk()
		{
			return EinreichungsfristOk(DateTime.Today);
		}

        /// <summary>
        /// Uses the same window check as LastschriftSperrgrund and is true only when the result is
        /// zero.
        /// </summary>
        private bool EinreichungsfristOk(DateTime einreichungsdatum)
        {
			return Sepahelper.EinreichungLastschriftOk(einreichungsdatum, Fällig, Bankkonto.Banktage, Bankkonto.BanktageMax) == 0;
        }

		private void Speichern()
        {
            SpeichernAnfang?.Invoke(this, EventArgs.Empty);
            // An open item takes precedence over an invoice, and the database is written only when
            // the stored flag differs from the selection.
            if (OffenePosten != null)
			{
				if (OffenePosten.InZahlungsverkehrSelektiert != Ausgewählt)
				{
					OffenePosten.InZahlungsverkehrSelektiert = Ausgewählt;
					new OffenepostenManager(Global.Database).Update(OffenePosten);
				}
			}
			else if (Rechnung != null)
			{
				if (Rechnung.Zahlungsverkehr != Ausgewählt)
				{
					Rechnung.Zahlungsverkehr = Ausgewählt;
					new RechnungManager(Global.Database).Update(Rechnung);
				}
			}
            SpeichernEnde?.Invoke(this, EventArgs.Empty);
        }

		private void HinweisChanged()
		{
			// Green only for the exact success text; any other non-empty hint is red, and an empty
			// hint clears both flags.
			ShouldGreen = (Hinweis == @"Einreichung ist möglich");
			ShouldRed = !string.IsNullOrEmpty(Hinweis) && !ShouldGreen;
		}
	}
}
