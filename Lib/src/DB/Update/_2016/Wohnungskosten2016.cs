using System;
using Lib.Enums;

namespace Lib.DB.Update._2016
{
	/// <summary>
	/// Cost position of an apartment. Setters raise change notification only when the value really
	/// changes.
	/// </summary>
	class Wohnungskosten2016 : EditableViewModel2016
	{
		#region Properties
		public int Id { get; set; }
		public string StringId { get; set; }
		/// <summary>
		/// Die Wohnung in der die Position anfällt.
		/// Ist dieses Feld eine GUID muss der Zugriff über StringId = ...
		/// sonst über Id = ... erfolgen.
		/// </summary>
		public string WohnungId { get; set; }

		private EinnahmeArt _typ;
		public EinnahmeArt Typ
		{
			get => _typ;
			set
			{
				// Enum comparison; an unchanged value returns early so no event is raised.
				if (value == _typ) return;
				_typ = value;
				OnPropertyChanged();
			}
		}

		private double _betrag;
		public double Betrag
		{
			get => _betrag;
			set
			{
				// Equals on double treats NaN as equal to NaN, unlike ==, so assigning NaN twice
				// raises no second event.
				if (value.Equals(_betrag)) return;
				_betrag = value;
				OnPropertyChanged();
			}
		}

		private DateTime _gültigAb;
		public DateTime GültigAb
		{
			get => _gültigAb;
			set
			{
				if (value.Equals(_gültigAb)) return;
				_gültigAb = value;
				OnPropertyChanged();
			}
		}

		private int? _gebäudekontoId;
		/// <summary>
		/// Falls die Kosten auf ein Gebäudekonto gebucht werden (werden müssen!)
		/// muss hier die Id dieses Kontos gesetzt werden.
		/// </summary>
		public int? GebäudekontoId
		{
			get => _gebäudekontoId;
			set
			{
				if (value == _gebäudekontoId) return;
				_gebäudekontoId = value;
				OnPropertyChanged();
			}
		}
		#endregion Properties
	}
}
