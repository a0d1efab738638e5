/*
 * Keeps one direct-debit mandate as a bindable model. Each backed setter stores a value only when
 * it differs and then raises the inherited OnPropertyChanged, so bound views refresh. The derived
 * read-only properties are recomputed from Status, the ids and the dates on each read and raise no
 * notification of their own. Iban is the one setter that also notifies its display form.
 * UpdateUsage is the one method that changes several fields together: it widens the first and last
 * usage dates and moves the debit type on, and IsUsedForDebit and IstAbgelaufen read those fields.
 */
using System;
using Lib.Annotations;
using Lib.Enums;
using Lib.Extensions;
using Lib.ViewModels;

namespace Lib.Model
{
	public class SepaMandat : EditableViewModel, IComparable<SepaMandat>
	{
		/// <summary>
		/// The static constructor runs once per type, so this shared counter is raised only once
		/// there; instance constructors read it without changing it.
		/// </summary>
		public static int StaticId;

		public int InstanzeId { get; }

		static SepaMandat()
		{
			StaticId++;
		}

		public SepaMandat()
		{
			// Copies the shared counter's value at construction time; the value changes only where
			// StaticId itself is written.
			InstanzeId = StaticId;
		}

		#region Properties

		#region foreign keys

		private int? _mieterId;

		public int? MieterId
		{
			get => _mieterId;
			set
			{
				// Nullable ints compare equal when both are null, so setting null twice raises no
				// second notification.
				if (value == _mieterId)
					return;
				_mieterId = value;
				OnPropertyChanged(nameof(MieterId));
			}
		}

		private int? _eigentümerId;

		public int? EigentümerId
		{
			get => _eigentümerId;
			set
			{
				if (value == _eigentümerId)
					return;
				_eigentümerId = value;
				OnPropertyChanged(nameof(EigentümerId));
			}
		}

		private int? _bankkontoId;

		public int? BankkontoId
		{
			get => _bankkontoId;
			set
			{
				if (value == _bankkontoId)
					return;
				_bankkontoId = value;
				OnPropertyChanged(nameof(BankkontoId));
			}
		}

		#endregion

		private string _referenznummer;

		public string Referenznummer
		{
			get => _referenznummer;
			set
			{
				if (value == _referenznummer)
					return;
				_referenznummer = value;
				OnPropertyChanged(nameof(Referenznummer));
			}
		}

		private SepamandatState _status;

		public SepamandatState Status
		{
			get => _status;
			set
			{
				if (value == _status)
					return;
				_status = value;
				OnPropertyChanged(nameof(Status));
			}
		}

		private int _prenotificationTime;

		public int Avisierungsfrist
		{
			get => _prenotificationTime;
			set
			{
				if (value == _prenotificationTime)
					return;
				_prenotificationTime = value;
				OnPropertyChanged(nameof(Avisierungsfrist));
			}
		}

		private string _strasse;

		public string Strasse
		{
			get => _strasse;
			set
			{
				if (value == _strasse) return;
				_strasse = value;
				OnPropertyChanged(nameof(Strasse));
			}
		}

		private string _plz;

		public string Plz
		{
			get => _plz;
			set
			{
				if (value == _plz) return;
				_plz = value;
				OnPropertyChanged(nameof(Plz));
			}
		}

		private string _ort;

		public string Ort
		{
			get => _ort;
			set
			{
				if (value == _ort) return;
				_ort = value;
				OnPropertyChanged(nameof(Ort));
			}
		}

		private string _kontoinhaber;

		public string Kontoinhaber
		{
			get => _kontoinhaber;
			set
			{
				if (value == _kontoinhaber) return;
				_kontoinhaber = value;
				OnPropertyChanged(nameof(Kontoinhaber));
			}
		}

		private string _iban;

		public string Iban
		{
			get => _iban;
			set
			{
				if (value == _iban) return;
				_iban = value;
				OnPropertyChanged(nameof(Iban));
				// IbanAnzeige has no setter of its own, so it is notified here, where its source
				// changes.
				OnPropertyChanged(nameof(IbanAnzeige));
			}
		}

		/// <summary>
		/// A null Iban yields an empty string instead of being passed on to GetIbanString.
		/// </summary>
		public string IbanAnzeige => Iban != null ? Iban.GetIbanString() : "";

		private string _bic;

		public string Bic
		{
			get => _bic;
			set
			{
				if (value == _bic) return;
				_bic = value;
				OnPropertyChanged(nameof(Bic));
			}
		}

		private string _glaubigerId;

		public string GläubigerId
		{
			get => _glaubigerId;
			set
			{
				if (value == _glaubigerId) return;
				_glaubigerId = value;
				OnPropertyChanged(nameof(GläubigerId));
			}
		}

		private string _glaubigerStrasse;

		public string GläubigerStrasse
		{
			get => _glaubigerStrasse;
			set
			{
				if (value == _glaubigerStrasse) return;
				_glaubigerStrasse = value;
				OnPropertyChanged(nameof(GläubigerStrasse));
			}
		}

		private string _glaubigerPlz;

		public string GläubigerPlz
		{
			get => _glaubigerPlz;
			set
			{
				if (value == _glaubigerPlz) return;
				_glaubigerPlz = value;
				OnPropertyChanged(nameof(GläubigerPlz));
			}
		}

		private string _glaubigerOrt;

		public string GläubigerOrt
		{
			get => _glaubigerOrt;
			set
			{
				if (value == _glaubigerOrt) return;
				_glaubigerOrt = value;
				OnPropertyChanged(nameof(GläubigerOrt));
			}
		}

		private string _glaubigerName;

		public string GläubigerName
		{
			get => _glaubigerName;
			set
			{
				if (value == _glaubigerName) return;
				_glaubigerName = value;
				OnPropertyChanged(nameof(GläubigerName));
			}
		}

		private DateTime? _von;

		public DateTime? GültigAb
		{
			get => _von;
			set
			{
				// Nullable Equals treats two nulls as equal and otherwise compares the date
				// values, so only a real change notifies.
				if (value.Equals(_von)) return;
				_von = value;
				OnPropertyChanged(nameof(GültigAb));
			}
		}

		private DateTime? _bis;

		public DateTime? GültigBis
		{
			get => _bis;
			set
			{
				if (value.Equals(_bis)) return;
				_bis = value;
				OnPropertyChanged(nameof(GültigBis));
			}
		}

		private DateTime? _firstUsageDate;

		public DateTime? FirstUsageDate
		{
			get => _firstUsageDate;
			set
			{
				if (value.Equals(_firstUsageDate)) return;
				_firstUsageDate = value;
				OnPropertyChanged(nameof(FirstUsageDate));
			}
		}

		/// <summary>
		/// Only an active mandate can count as expired. Unused mandates expire three years after
		/// GültigAb, used ones three years after LastUsageDate, and any mandate expires once
		/// GültigBis lies before today. The checks are strict, so a last use exactly three years
		/// before today is not yet expired, but one day earlier is. If neither GültigAb nor
		/// LastUsageDate is set, only GültigBis can expire it.
		/// </summary>
		public bool IstAbgelaufen()
		{
			if (Status == SepamandatState.Aktiv)
			{
				if (LastUsageDate == null && GültigAb != null && GültigAb.Value.AddYears(3) < DateTime.Today)
					return true;
				if (LastUsageDate != null && LastUsageDate.Value.AddYears(3) < DateTime.Today)
					return true;
				if (GültigBis != null && GültigBis.Value < DateTime.Today)
					return true;
			}

			return false;
		}

		private DateTime? _lastUsageDate;

		public DateTime? LastUsageDate
		{
			get => _lastUsageDate;
			set
			{
				if (value.Equals(_lastUsageDate)) return;
				_lastUsageDate = value;
				OnPropertyChanged(nameof(LastUsageDate));
			}
		}

		private DateTime? _signatureDate;

		public DateTime? UnterschriebenAm
		{
			get => _signatureDate;
			set
			{
				if (value.Equals(_signatureDate)) return;
				_signatureDate = value;
				OnPropertyChanged(nameof(UnterschriebenAm));
			}
		}

		private DateTime? _printDate;

		public DateTime? PrintDate
		{
			get => _printDate;
			set
			{
				if (value.Equals(_printDate)) return;
				_printDate = value;
				OnPropertyChanged(nameof(PrintDate));
			}
		}

		private bool _istMigriert;

		public bool IstMigriert
		{
			get => _istMigriert;
			set
			{
				if (value == _istMigriert) return;
				_istMigriert = value;
				OnPropertyChanged(nameof(IstMigriert));
			}
		}

		private string _kommentar;

		public string Kommentar
		{
			get => _kommentar;
			set
			{
				if (value == _kommentar) return;
				_kommentar = value;
				OnPropertyChanged(nameof(Kommentar));
			}
		}

		private Lastschrifttypen _lastschrifttyp;

		public Lastschrifttypen Lastschrifttyp
		{
			get => _lastschrifttyp;
			set
			{
				if (value == _lastschrifttyp) return;
				_lastschrifttyp = value;
				OnPropertyChanged(nameof(Lastschrifttyp));
			}
		}

		#region calculated properties

		/// <summary>
		/// Assigned as soon as either a tenant id or an owner id is set.
		/// </summary>
		public bool IstZugeordnet => MieterId != null || EigentümerId != null;

		/// <summary>
		/// Plain auto-property without notification; IstEinzelDruck is always its complement and is
		/// not notified either.
		/// </summary>
		public bool IstListDruck { get; set; }

		public bool IstEinzelDruck => !IstListDruck;

		/// <summary>
		/// Editable and IsReadOnly are exact complements, both depending only on Status being
		/// Wartend; a Status change does not notify them.
		/// </summary>
		public bool Editable => Status == SepamandatState.Wartend;

		public bool IsReadOnly => !(Status == SepamandatState.Wartend);

		/// <summary>
		/// Deletion is blocked only for a mandate that is both active and assigned. For example,
		/// Aktiv with MieterId 5 gives false, while Aktiv with no ids or Wartend with ids gives
		/// true.
		/// </summary>
		public bool IsDeleteable => !(Status == SepamandatState.Aktiv && IstZugeordnet);

		/// <summary>
		/// Uses DateTime.Now, so the time of day counts, unlike IstAbgelaufen's DateTime.Today. A
		/// missing GültigAb makes this false, while a missing GültigBis is treated as open-ended.
		/// </summary>
		public bool AktivUndZeitlichGültig
			=> Status == SepamandatState.Aktiv && GültigAb != null && GültigAb.Value <= DateTime.Now &&
				(GültigBis ?? DateTime.MaxValue) >= DateTime.Now;

		/// <summary>
		/// Missing bounds become MinValue and MaxValue, so the period is open on that side.
		/// </summary>
		public Periode Periode => new Periode(GültigAb ?? DateTime.MinValue, GültigBis ?? DateTime.MaxValue);

		#endregion

		#endregion

		#region Methods

		public string StatusString => Status.ToString();

		/// <summary>
		/// Returns null when the date is valid and a German message otherwise. Both bounds are
		/// inclusive, and missing bounds are replaced by fixed far-past and far-future dates.
		/// </summary>
		public string IstFälligkeitsdatumValid(DateTime fälligkeitsdatum)
		{
			var von = GültigAb ?? new DateTime(1900, 1, 1);
			var bis = GültigBis ?? new DateTime(3000, 1, 1);
			if (fälligkeitsdatum < von)
				return $"Mandat ist am {fälligkeitsdatum:d} noch nicht aktiv";
			if (fälligkeitsdatum > bis)
				return $"Mandat ist am {fälligkeitsdatum:d} schon abgelaufen";
			return null;
		}

		public bool IsUsedForDebit => FirstUsageDate != null;

		/// <summary>
		/// Keeps the earliest and the latest execution date, so calls may come in any order. For
		/// example, a first call with date D sets both dates to D, and a later call with an earlier
		/// date E only lowers FirstUsageDate. After any use a FRST mandate becomes RCUR; other
		/// types stay unchanged.
		/// </summary>
		public void UpdateUsage(DateTime ausfuehungsdatum)
		{
			if (FirstUsageDate == null || ausfuehungsdatum < FirstUsageDate.Value)
				FirstUsageDate = ausfuehungsdatum;
			if (LastUsageDate == null || ausfuehungsdatum > LastUsageDate.Value)
				LastUsageDate = ausfuehungsdatum;

			if (Lastschrifttyp == Lastschrifttypen.FRST)
				Lastschrifttyp = Lastschrifttypen.RCUR;
		}

		/// <summary>
		/// Culture-sensitive ordering by Referenznummer, where a null reference number sorts first.
		/// A null other throws a NullReferenceException.
		/// </summary>
		public int CompareTo([NotNull] SepaMandat other) =>
			string.Compare(Referenznummer, other.Referenznummer, StringComparison.CurrentCulture);


		/// <summary>
		/// A new mandate starts as Wartend, so it is editable and deletable, with Avisierungsfrist
		/// 14.
		/// </summary>
		[NotNull]
		public static SepaMandat GetDefaultMandat()
			=> new SepaMandat
			{
				Avisierungsfrist = 14,
				Status = SepamandatState.Wartend
			};

		#endregion
	}
}
