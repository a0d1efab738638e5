/*
 * Wraps a stored address as a grid row whose two date columns map to different model fields
 * depending on the document type the picker stored in a static before the row was built. GetList
 * loads the addresses with their roles through the manager and wraps each one, and CompareTo
 * orders rows by Id. The date setters write back into the wrapped model and raise change
 * notifications, but skip values equal to the current one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;

namespace Lib.ViewModels
{
	public class AdresseViewModel : BaseViewModel, IComparable<AdresseViewModel>
	{
		/// <summary>
		/// Set by the picker's constructor; each row keeps the value current when it was created.
		/// </summary>
		private static AdressenauswahlTyp _auswahlTyp;

		public static void SetAuswahlTyp(AdressenauswahlTyp typ)
		{
			_auswahlTyp = typ;
		}

		/// <summary>
		/// Copied from the static in the constructor, so a later SetAuswahlTyp call leaves existing
		/// rows unchanged.
		/// </summary>
		private readonly AdressenauswahlTyp _typ;

		public AdresseViewModel(Model.Adresse adresse)
		{
			Original = adresse;
			_typ = _auswahlTyp;
		}

		[Browsable(false)]
		public Model.Adresse Original { get; }

		public string Firma => Original.Firma;
		public string Name => Original.Nachname;
		public string Vorname => Original.Vorname;

		[DisplayName("Straße")]
		public string Strasse => Original.Strasse1;

		[DisplayName("PLZ")]
		public string Plz => Original.Plz1;

		public string Ort => Original.Ort1;
		public string Land => Original.Land1;

		public string RollenString => Original.RollenString;

		public DateTime? Gedruckt
		{
			get
			{
				switch (_typ)
				{
					case AdressenauswahlTyp.Einwilligung:
						return Original.EinwilligungGedrucktAm;
					case AdressenauswahlTyp.Verschwiegenheit:
						return Original.VerschwiegenheitGedrucktAm;
					// Auskunft and any other type read the Auskunft date here.
					default:
						return Original.AuskunftErteiltAm;
				}
			}
			set
			{
				// An equal value, including null over null, returns early and raises no
				// notification.
				if (Equals(value, Gedruckt))
				{
					return;
				}
				// There is no default branch, so a type other than the three listed writes nothing
				// but still raises PropertyChanged.
				switch (_typ)
				{
					case AdressenauswahlTyp.Einwilligung:
						Original.EinwilligungGedrucktAm = value;
						break;
					case AdressenauswahlTyp.Verschwiegenheit:
						Original.VerschwiegenheitGedrucktAm = value;
						break;
					case AdressenauswahlTyp.Auskunft:
						Original.AuskunftErteiltAm = value;
						break;
				}
				OnPropertyChanged();
			}
		}

		public DateTime? Unterschrieben
		{
			get
			{
				switch (_typ)
				{
					case AdressenauswahlTyp.Einwilligung:
						return Original.EinwilligungUnterschriebenAm;
					// Every type except Einwilligung reads the Verschwiegenheit signed date,
					// Auskunft included.
					default:
						return Original.VerschwiegenheitUnterschriebenAm;
				}
			}
			set
			{
				if (Equals(value, Unterschrieben))
				{
					return;
				}
				// For Auskunft neither case matches, so nothing is written, yet the notification
				// below still fires.
				switch (_typ)
				{
					case AdressenauswahlTyp.Einwilligung:
						Original.EinwilligungUnterschriebenAm = value;
						break;
					case AdressenauswahlTyp.Verschwiegenheit:
						Original.VerschwiegenheitUnterschriebenAm = value;
						break;
				}

				OnPropertyChanged();
			}
		}


		public static List<AdresseViewModel> GetList(Database database)
		{
			var adressen = new AdressenManager(database).SelectMitRollen();
			var viewList = new List<AdresseViewModel>();
			foreach (var adresse in adressen)
			{
				viewList.Add(new AdresseViewModel(adresse));
			}

			return viewList;
		}

		public int CompareTo(AdresseViewModel other)
		{
			// Ascending by Id, so a row with Id 3 sorts before one with Id 7.
			return Original.Id.CompareTo(other.Original.Id);
		}
	}
}
