/*
 * Defines fixed numeric ids for fuel types and allocation keys, and sorts allocation keys by
 * whether TageBerücksichtigen applies to them.
 */
namespace Lib.Constants
{
	public static class BrennstoffeIds
	{
		public static int LeichtesHeizöl = 1;
		public static int SchweresHeizöl = 2;
		public static int Ferwärme = 12;
	}

	public static class UmlageschlüsselIds
	{
		public const int Keiner = 1;
		public const int AnzahlWasserzähler = 2;
		public const int AnzahlWohnungen = 3;
		public const int Aufzugnutzer = 4;
		public const int BeheizteFläche = 5;
		public const int HeizkostenVerbrauchseinheiten = 6;
		public const int AnzahlHkvZähler = 7;
		public const int Miteigentumsanteil = 8;
		public const int Personentage = 9;
		public const int Wohnfläche = 10;
		public const int Stromverbrauch = 11;
		public const int UmbauterRaum = 12;
		public const int Wärmezähler = 13;
		public const int WasserverbrauchGesamt = 14;
		public const int WasserverbrauchKalt = 15;
		public const int WasserverbrauchWarm = 16;

		/// <summary>
		/// Returns true for nine of the sixteen key ids (2, 3, 4, 5, 7, 8, 10, 12, 13) and false
		/// for the rest and for any unknown id; for example Wohnfläche (10) gives true,
		/// Personentage (9) gives false.
		/// </summary>
		public static bool TageBerücksichtigen(int umlageschlüsselId)
		{
			switch (umlageschlüsselId)
			{
				case AnzahlWasserzähler:
				case AnzahlWohnungen:
				case Aufzugnutzer:
				case BeheizteFläche:
				case AnzahlHkvZähler:
				case Miteigentumsanteil:
				case Wohnfläche:
				case UmbauterRaum:
				case Wärmezähler:
					return true;
			}

			return false;
		}
	}
}
