/*
 * Turns an address and a Verwalter into a flat, read-only row object for text templates, and
 * Master carries a list of these rows. Nearly all string properties read the wrapped address on
 * each access and turn null into an empty string. The bank properties use Bankkonto1 and
 * Bankkonto2 through null-conditional access. Original exposes the wrapped address itself but is
 * marked Browsable(false), so it is hidden from property browsing.
 */
using System.Collections.Generic;
using Lib.Annotations;
using Lib.Model;

namespace Lib.Reports.Textvorlagen {
	using Adresse = Lib.Model.Adresse;


	public class Master {
		public List<Slave> Slave { get; set; }
	}

	public class Slave {

		/// <summary>
		/// Holds the same address object that was passed in, so every property below reflects its
		/// state at the moment the property is read.
		/// </summary>
		[NotNull] private readonly Adresse _adresse;

		public Slave(
			[NotNull] Adresse adresse,
			[NotNull] Verwalter verwalter) {
			_adresse = adresse;
			Verwalter = verwalter;
		}

		[System.ComponentModel.Browsable(false)]
		[NotNull]
		public Adresse Original => _adresse;

		[NotNull]
		public Verwalter Verwalter { get; }

		/// <summary>
		/// The only settable value; it stays null unless a caller assigns it after construction.
		/// </summary>
		public double? Miteigentumsanteile { get; set; }

		public string Anrede => _adresse.Anrede ?? "";

		/// <summary>
		/// Unlike most string properties here, Briefanrede, BriefanredeReport and AnredeReport pass
		/// the free-text value through with no empty-string fallback, so they can return null.
		/// </summary>
		public string Briefanrede => _adresse.BriefanredeFrei;

		public string BriefanredeReport => Briefanrede;

		public string AnredeReport => _adresse.AnredeFrei;

		public string Firma => _adresse.Firma ?? "";

		public string Vorname => _adresse.Vorname ?? "";

		public string Nachname => _adresse.Nachname ?? "";

		public string Strasse1 => _adresse.Strasse1 ?? "";

		public string Strasse2 => _adresse.Strasse2 ?? "";

		public string Plz1 => _adresse.Plz1 ?? "";

		public string Plz2 => _adresse.Plz2 ?? "";

		public string Ort1 => _adresse.Ort1 ?? "";

		public string Land1 => _adresse.Land1 ?? "";

		public string Ort2 => _adresse.Ort2 ?? "";

		public string Land2 => _adresse.Land2 ?? "";

		public string Telefon1 => _adresse.Telefon1 ?? "";

		public string Telefon2 => _adresse.Telefon2 ?? "";

		public string Telefax1 => _adresse.Telefax1 ?? "";

		public string Telefax2 => _adresse.Telefax2 ?? "";

		public string Mobil1 => _adresse.Mobil1 ?? "";

		public string Mobil2 => _adresse.Mobil2 ?? "";

		public string Email1 => _adresse.Email1 ?? "";

		public string Email2 => _adresse.Email2 ?? "";

		public string Web1 => _adresse.Web1 ?? "";

		public string Web2 => _adresse.Web2 ?? "";

		public string Notiz => _adresse.Notiz ?? "";

		/// <summary>
		/// The null-conditional access turns a missing account into an empty string instead of an
		/// exception; Bic2, Iban and Bank follow the same pattern.
		/// </summary>
		public string Bic1 => _adresse.Bankkonto1?.Bic ?? "";

		public string Bic2 => _adresse.Bankkonto2?.Bic ?? "";

		public string Iban1 => _adresse.Bankkonto1?.Iban ?? "";

		public string Iban2 => _adresse.Bankkonto2?.Iban ?? "";

		public string Kontoinhaber1 => _adresse.Bankkonto1?.Kontoinhaber ?? "";

		public string Kontoinhaber2 => _adresse.Bankkonto2?.Kontoinhaber ?? "";

		public string Bank1 => _adresse.Bankkonto1?.Institut ?? "";

		public string Bank2 => _adresse.Bankkonto2?.Institut ?? "";
	}

}
