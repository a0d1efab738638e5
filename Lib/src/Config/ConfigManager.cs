/*
 * Holds the program's user settings as named string values in an XML file, with one typed property
 * per setting that reads through a single helper and writes back at once. Each getter passes a
 * default to the helper for a key that has no value, while enum settings go through GetEnum so
 * that an unreadable stored name also falls back to the default. Each setter turns its value into
 * a string, and Set stores it under the property's own name and saves the file immediately.
 * Callers need no load or save step of their own.
 */
using System;
using System.Globalization;
using Lib.Annotations;
using Lib.Enums;
using Lib.Helpers;

namespace Lib.Config
{
	/// <summary>
	/// User settings of the program (Global.Konfig), kept in Config.xml through ConfigHelper. Each
	/// property is stored under its own name; a setter writes the file at once.
	/// </summary>
	public class ConfigManager
	{
		/// <summary>
		/// Every property reads and writes through this one helper, which holds the values for the
		/// file given to the constructor.
		/// </summary>
		[NotNull]
		private readonly ConfigHelper _helper;

		/// <summary>
		/// The path is only handed on; this class does no checks of its own on the path or the
		/// file.
		/// </summary>
		public ConfigManager([NotNull] string pathToXml)
		{
			_helper = new ConfigHelper(pathToXml);
		}

		#region Allgemein

		public string LastUsedDbFile
		{
			// A null default means a missing key reads back as null, so callers must handle the
			// case where no database file has been stored yet.
			get => _helper.GetValue(nameof(LastUsedDbFile), (string) null);
			set => Set(nameof(LastUsedDbFile), value);
		}

		public bool UseWord
		{
			get => _helper.GetValue(nameof(UseWord), false);
			// Booleans are stored as "True" or "False" through bool.ToString, and the getter's
			// false default applies while the key is missing.
			set => Set(nameof(UseWord), value.ToString());
		}

		public bool FensterSpeichern
		{
			get => _helper.GetValue(nameof(FensterSpeichern), true);
			set => Set(nameof(FensterSpeichern), value.ToString());
		}

		/// <summary>
		/// Position and size of the main window in its normal state, kept while FensterSpeichern is
		/// set; the defaults are those of the main window itself (position left to Windows).
		/// </summary>
		public double FensterLinks
		{
			// NaN as the default for the left and top edges tells callers that no position has
			// been stored yet.
			get => _helper.GetValue(nameof(FensterLinks), double.NaN);
			// Doubles are written with the invariant culture, so 1280.5 is stored as "1280.5" and
			// not "1280,5" under a German locale.
			set => Set(nameof(FensterLinks), value.ToString(CultureInfo.InvariantCulture));
		}

		public double FensterOben
		{
			get => _helper.GetValue(nameof(FensterOben), double.NaN);
			set => Set(nameof(FensterOben), value.ToString(CultureInfo.InvariantCulture));
		}

		public double FensterBreite
		{
			get => _helper.GetValue(nameof(FensterBreite), 1280d);
			set => Set(nameof(FensterBreite), value.ToString(CultureInfo.InvariantCulture));
		}

		public double FensterHöhe
		{
			get => _helper.GetValue(nameof(FensterHöhe), 800d);
			set => Set(nameof(FensterHöhe), value.ToString(CultureInfo.InvariantCulture));
		}

		public bool FensterMaximiert
		{
			get => _helper.GetValue(nameof(FensterMaximiert), true);
			set => Set(nameof(FensterMaximiert), value.ToString());
		}

		public Startmasken Startmaske
		{
			// Enum settings are stored by name through ToString and read back through GetEnum, so
			// renaming an enum member makes older stored values fall back to the default.
			get => GetEnum(nameof(Startmaske), Startmasken.Dashboard);
			set => Set(nameof(Startmaske), value.ToString());
		}

		public string DtaPfad
		{
			get => _helper.GetValue(nameof(DtaPfad), (string) null);
			set => Set(nameof(DtaPfad), value);
		}

		public string UpdateVerzeichnis
		{
			get => _helper.GetValue(nameof(UpdateVerzeichnis), (string) null);
			set => Set(nameof(UpdateVerzeichnis), value);
		}

		public DateTime UmfrageDatum
		{
			// On the first read with no stored value, the setter writes GetErstesDatum to the
			// file, so that date is fixed from then on. The second GetValue call then reads the
			// stored date, and its default applies only if that value is still missing.
			get
			{
				// The first date is fixed at the first read and kept like the dates that DlgUmfrage stores.
				if (_helper.GetValue(nameof(UmfrageDatum), (string) null) == null)
					UmfrageDatum = UmfrageHelper.GetErstesDatum();
				return _helper.GetValue(nameof(UmfrageDatum), UmfrageHelper.GetErstesDatum());
			}
			// The date is written with the current culture, not the invariant culture used for the
			// doubles, so the stored text depends on the machine's regional settings at the time
			// of writing.
			set => Set(nameof(UmfrageDatum), value.ToString(CultureInfo.CurrentCulture));
		}

		public bool UmfrageAnzeigen
		{
			get => _helper.GetValue(nameof(UmfrageAnzeigen), true);
			set => Set(nameof(UmfrageAnzeigen), value.ToString());
		}

		public bool WohnungenNurAktuelleAnzeigen
		{
			get => _helper.GetValue(nameof(WohnungenNurAktuelleAnzeigen), true);
			set => Set(nameof(WohnungenNurAktuelleAnzeigen), value.ToString());
		}

		public string CsvImportAdressenZuordnungen
		{
			get => _helper.GetValue(nameof(CsvImportAdressenZuordnungen), (string) null);
			set => Set(nameof(CsvImportAdressenZuordnungen), value);
		}

		public string CsvImportKontoauszügeZuordnungen
		{
			get => _helper.GetValue(nameof(CsvImportKontoauszügeZuordnungen), (string) null);
			set => Set(nameof(CsvImportKontoauszügeZuordnungen), value);
		}

		#endregion

		#region Abrechnung

		/// <summary>
		/// Days from today to the payment due date of a tenant statement.
		/// </summary>
		public int MieterabrechnungZahlungsziel
		{
			// Defaults to 14 days when the key is missing; the value is stored as an
			// invariant-culture integer string.
			get => _helper.GetValue(nameof(MieterabrechnungZahlungsziel), 14);
			set => Set(nameof(MieterabrechnungZahlungsziel), value.ToString(CultureInfo.InvariantCulture));
		}

		public SortierungUmlagekonten AbrechnungSortierungUmlagekonten
		{
			get => GetEnum(nameof(AbrechnungSortierungUmlagekonten), SortierungUmlagekonten.Nummer);
			set => Set(nameof(AbrechnungSortierungUmlagekonten), value.ToString());
		}

		public bool KontenentwicklungDrucken
		{
			get => _helper.GetValue(nameof(KontenentwicklungDrucken), true);
			set => Set(nameof(KontenentwicklungDrucken), value.ToString());
		}

		public bool BankkontenMitNullAusblenden
		{
			get => _helper.GetValue(nameof(BankkontenMitNullAusblenden), false);
			set => Set(nameof(BankkontenMitNullAusblenden), value.ToString());
		}

		public bool AufteilungProEigentümer
		{
			get => _helper.GetValue(nameof(AufteilungProEigentümer), false);
			set => Set(nameof(AufteilungProEigentümer), value.ToString());
		}

		public bool AnlageBeiträgeDrucken
		{
			get => _helper.GetValue(nameof(AnlageBeiträgeDrucken), false);
			set => Set(nameof(AnlageBeiträgeDrucken), value.ToString());
		}

		public bool TitelblattDrucken
		{
			get => _helper.GetValue(nameof(TitelblattDrucken), true);
			set => Set(nameof(TitelblattDrucken), value.ToString());
		}

		public bool PersonentaglisteDrucken
		{
			get => _helper.GetValue(nameof(PersonentaglisteDrucken), false);
			set => Set(nameof(PersonentaglisteDrucken), value.ToString());
		}

		public bool KontrolllisteDrucken
		{
			get => _helper.GetValue(nameof(KontrolllisteDrucken), false);
			set => Set(nameof(KontrolllisteDrucken), value.ToString());
		}

		public bool BerechnungdetailsDrucken
		{
			get => _helper.GetValue(nameof(BerechnungdetailsDrucken), false);
			set => Set(nameof(BerechnungdetailsDrucken), value.ToString());
		}

		public bool DokumentArchivieren
		{
			get => _helper.GetValue(nameof(DokumentArchivieren), true);
			set => Set(nameof(DokumentArchivieren), value.ToString());
		}

		public bool IstVerwalterAdresseByAbrechnung
		{
			get => _helper.GetValue(nameof(IstVerwalterAdresseByAbrechnung), false);
			set => Set(nameof(IstVerwalterAdresseByAbrechnung), value.ToString());
		}

		public bool IstZielgruppeMieter
		{
			get => _helper.GetValue(nameof(IstZielgruppeMieter), false);
			set => Set(nameof(IstZielgruppeMieter), value.ToString());
		}

		#endregion

		#region Wirtschaftsplan

		public SortierungUmlagekonten WirtschaftsplanSortierungUmlagekonten
		{
			get => GetEnum(nameof(WirtschaftsplanSortierungUmlagekonten), SortierungUmlagekonten.Nummer);
			set => Set(nameof(WirtschaftsplanSortierungUmlagekonten), value.ToString());
		}

		public Rundungstyp WirtschaftsplanRundungstyp
		{
			// Defaults to no rounding; Rundungszahl below supplies the rounding step and defaults
			// to Eins.
			get => GetEnum(nameof(WirtschaftsplanRundungstyp), Rundungstyp.NichtRunden);
			set => Set(nameof(WirtschaftsplanRundungstyp), value.ToString());
		}

		public Rundungszahl WirtschaftsplanRundungszahl
		{
			get => GetEnum(nameof(WirtschaftsplanRundungszahl), Rundungszahl.Eins);
			set => Set(nameof(WirtschaftsplanRundungszahl), value.ToString());
		}

		#endregion

		#region Buchungen

		public bool BuchungenAlleKontenAnzeigen
		{
			get => _helper.GetValue(nameof(BuchungenAlleKontenAnzeigen), false);
			set => Set(nameof(BuchungenAlleKontenAnzeigen), value.ToString());
		}

		public PeriodeTypen BuchungenFilterPeriodeTyp
		{
			get => GetEnum(nameof(BuchungenFilterPeriodeTyp), PeriodeTypen.Alle);
			set => Set(nameof(BuchungenFilterPeriodeTyp), value.ToString());
		}

		public bool BuchungenStornoAusblenden
		{
			get => _helper.GetValue(nameof(BuchungenStornoAusblenden), false);
			set => Set(nameof(BuchungenStornoAusblenden), value.ToString());
		}

		#endregion

		#region Mahnungen

		public MahnungenDruckAuswahl MahnungenDruckAuswahl
		{
			get => GetEnum(nameof(MahnungenDruckAuswahl), MahnungenDruckAuswahl.Alle);
			set => Set(nameof(MahnungenDruckAuswahl), value.ToString());
		}

		public bool MahnungenMieterDrucken
		{
			get => _helper.GetValue(nameof(MahnungenMieterDrucken), true);
			set => Set(nameof(MahnungenMieterDrucken), value.ToString());
		}

		public bool MahnungenEigentümerDrucken
		{
			get => _helper.GetValue(nameof(MahnungenEigentümerDrucken), true);
			set => Set(nameof(MahnungenEigentümerDrucken), value.ToString());
		}

		public bool MahnungenÜbersichtErstellen
		{
			get => _helper.GetValue(nameof(MahnungenÜbersichtErstellen), false);
			set => Set(nameof(MahnungenÜbersichtErstellen), value.ToString());
		}

		public bool MahnungenArchivieren
		{
			get => _helper.GetValue(nameof(MahnungenArchivieren), true);
			set => Set(nameof(MahnungenArchivieren), value.ToString());
		}

		#endregion

		/// <summary>
		/// The default is turned into its name and passed to the helper, so a missing key parses
		/// back to the default itself. A stored text that Enum.TryParse rejects, such as a
		/// misspelled name, also returns defaultValue instead of throwing. For example, a stored
		/// "Nummer" yields SortierungUmlagekonten.Nummer.
		/// </summary>
		private T GetEnum<T>(string key, T defaultValue) where T : struct
		{
			return Enum.TryParse(_helper.GetValue(key, defaultValue.ToString()), out T wert) ? wert : defaultValue;
		}

		/// <summary>
		/// Each call saves the whole file at once, so setting the five window properties in a row
		/// writes the file five times. A value is persisted as soon as its property is assigned,
		/// with no way to batch or undo the writes.
		/// </summary>
		private void Set(string key, string value)
		{
			_helper[key] = value;
			_helper.Save();
		}
	}
}
