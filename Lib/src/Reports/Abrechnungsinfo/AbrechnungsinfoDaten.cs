/*
 * Serializable report rows. Each Master stands for one user and bundles building, flat, address,
 * both periods, the shared building figures, an energy-mix list of Energie lines and three
 * Verbrauch lists. Masters sort by the flat's Original value.
 */
using System;
using System.Collections.Generic;

namespace Lib.Reports.Abrechnungsinfo
{
	[Serializable]
	public class Energie
	{
		/// <summary>
		/// In the task, 1 marks the building total line, 2 a fuel share line and 3 the user's own
		/// share line.
		/// </summary>
		public int LineType { get; set; }
		public int LineNr { get; set; }
		public string Art { get; set; }
		public double Menge { get; set; }
		public double Primärfaktor { get; set; }
		public double? Co2Faktor { get; set; }
		public double? Co2Emission { get; set; }
		public double Anteil { get; set; }
		public string Brennstoff { get; set; }
	}

	[Serializable]
	public class Gebäudedata
	{
		public Gebäudedata()
		{
			Heizung = new Info();
			Warmwasser = new Info();
		}

		public Info Heizung { get; set; }
		public Info Warmwasser { get; set; }
		public string Brennstoff { get; set; }
		public bool IstFernwärme { get; set; }
		public double KwhMenge { get; set; }
		public double Co2Menge { get; set; }
		public string MesseinheitCo2 { get; set; }
		public double Fläche { get; set; }
	}

	[Serializable]
	public class Info
	{
		public double KwhMenge { get; set; }
		public double Referenzverbrauch { get; set; }
	}

	[Serializable]
	public class Master : IComparable<Master>
	{
		public Gebäude Gebäude { get; set; }
		public Wohnung Wohnung { get; set; }
		public Adresse Adresse { get; set; }
		public Periode Periode { get; set; }
		public Periode Vorperiode { get; set; }
		public Gebäudedata Data { get; set; }
		public List<Energie> Energiemix { get; set; }
		public List<Verbrauch> Verbräuche4 { get; set; }
		public List<Verbrauch> Verbräuche5 { get; set; }
		public List<Verbrauch> Verbräuche6 { get; set; }

		/// <summary>
		/// result.Sort() in the task relies on this, so report order follows Wohnung.Original.
		/// </summary>
		public int CompareTo(Master other)
		{
			return Wohnung.Original.CompareTo(other.Wohnung.Original);
		}
	}

	[Serializable]
	public class Verbrauch
	{
		public string Type { get; set; }
		public Periode Periode { get; set; }
		public double? IhrVerbrauch { get; set; }
		public double? Fläche { get; set; }

		/// <summary>
		/// Falls back to 1 when the area is missing or zero, so VbFläche never divides by zero.
		/// With Fläche null and IhrVerbrauch 500, VbFläche is 500.
		/// </summary>
		private double FlächeMein
		{
			get
			{
				if (Fläche.HasValue && Fläche.Value != 0d)
				{
					return Fläche.Value;
				}
				return 1d;
			}
		}

		/// <summary>
		/// Consumption per area, or null when there is no consumption. For example, 1200 kWh on 80
		/// m² gives 15.
		/// </summary>
		public double? VbFläche
		{
			get
			{
				if (!IhrVerbrauch.HasValue)
				{
					return null;
				}
				return IhrVerbrauch.Value / FlächeMein;
			}
		}

		public double Referenzverbrauch { get; set; }
		public double? Klimafaktor { get; set; }
	}
}
