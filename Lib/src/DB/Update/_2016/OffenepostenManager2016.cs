/*
 * Defines the record OffenePosten2016 and the manager that stores it in the OffenePosten table.
 * Property setters raise change notifications only when a value actually changes; Id and GebaudeId
 * are plain properties that raise none. The manager's _GetFields, _ItemToValues and _ValuesToItem
 * list the same 15 columns in the same order and must stay aligned. SelectByGebaude filters the
 * base select by building id.
 */
using Lib.Enums;

namespace Lib.DB.Update._2016
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using Lib.Model;

	#nullable disable

	/// <summary>
	/// Each setter compares with the stored field first and returns early, so listeners get one
	/// notification per actual change.
	/// </summary>
	public class OffenePosten2016 : EditableViewModel2016
	{
		private string _kontoId;
		private double _betrag;
		private bool _istEigentümer;
		private string _monat;
		private EinnahmeArt _einnahmeart;
		private int _mahnstufe;
		private DateTime _mahndatum;
		private DateTime _fälligAm;
		private bool _istSonderbuchung;
		private bool _istMahnung;
		private DateTime _lastMahndatum;
		private int? _gebaudekontoId;
		public string Id { get; set; }

		public string GebaudeId { get; set; }

		public string KontoId
		{
			get => _kontoId;
			set
			{
				if (value == _kontoId) return;
				_kontoId = value;
				OnPropertyChanged();
			}
		}

		public double Betrag
		{
			get => _betrag;
			set
			{
				// double.Equals treats NaN as equal to NaN, so setting NaN twice notifies only
				// once.
				if (value.Equals(_betrag)) return;
				_betrag = value;
				OnPropertyChanged();
			}
		}

		public bool IstEigentümer
		{
			get => _istEigentümer;
			set
			{
				if (value == _istEigentümer) return;
				_istEigentümer = value;
				OnPropertyChanged();
			}
		}

		public string Monat
		{
			get => _monat;
			set
			{
				if (value == _monat) return;
				_monat = value;
				OnPropertyChanged();
			}
		}

		public EinnahmeArt Einnahmeart
		{
			get => _einnahmeart;
			set
			{
				if (value == _einnahmeart) return;
				_einnahmeart = value;
				OnPropertyChanged();
			}
		}

		public int Mahnstufe
		{
			get => _mahnstufe;
			set
			{
				if (value == _mahnstufe) return;
				_mahnstufe = value;
				OnPropertyChanged();
			}
		}

		public DateTime Mahndatum
		{
			get => _mahndatum;
			set
			{
				if (value.Equals(_mahndatum)) return;
				_mahndatum = value;
				OnPropertyChanged();
			}
		}

		public DateTime FälligAm
		{
			get => _fälligAm;
			set
			{
				if (value.Equals(_fälligAm)) return;
				_fälligAm = value;
				OnPropertyChanged();
			}
		}

		public bool IstSonderbuchung
		{
			get => _istSonderbuchung;
			set
			{
				if (value == _istSonderbuchung) return;
				_istSonderbuchung = value;
				OnPropertyChanged();
			}
		}

		public bool IstMahnung
		{
			get => _istMahnung;
			set
			{
				if (value == _istMahnung) return;
				_istMahnung = value;
				OnPropertyChanged();
			}
		}

		public DateTime LastMahndatum
		{
			get => _lastMahndatum;
			set
			{
				if (value.Equals(_lastMahndatum)) return;
				_lastMahndatum = value;
				OnPropertyChanged();
			}
		}

		public int? GebaudekontoId
		{
			get => _gebaudekontoId;
			set
			{
				// The nullable comparison treats null as equal to null and as unequal to any
				// number.
				if (value == _gebaudekontoId) return;
				_gebaudekontoId = value;
				OnPropertyChanged();
			}
		}

		private bool _inZahlungsverkehrSelektiert;

		public bool InZahlungsverkehrSelektiert
		{
			get => _inZahlungsverkehrSelektiert;
			set
			{
				if (value == _inZahlungsverkehrSelektiert) return;
				_inZahlungsverkehrSelektiert = value;
				OnPropertyChanged();
			}
		}

		public DateTime MonatDatum
		{
			// Puts the day "01." in front of Monat and parses with the current culture, so a Monat
			// of month and year joined by a dot yields the first day of that month. A null or
			// empty Monat yields default(DateTime).
			get
			{
				if (!string.IsNullOrEmpty(Monat)) return DateTime.Parse("01." + Monat);
				return default;
			}
		}

		public override string ToString()
		{
			return $"{Betrag}, istEig={IstEigentümer} id={Id}";
		}
	}

	public class OffenepostenManager2016 : BaseManager2016<OffenePosten2016>
	{
		public OffenepostenManager2016(Database db) : base(db)
		{ }

		public List<OffenePosten2016> SelectByGebaude(string gebaudeId)
		{
			var sql = _getSelectSQL();
			// Single quotes are doubled so the id stays one SQL string literal; a null id gives
			// GebID=''.
			sql += " WHERE GebID='" + gebaudeId?.Replace("'", "''") + "'";
			return Select(sql);
		}

		public override int Update(OffenePosten2016 model)
		{
			// Only new items without an Id receive a GUID string.
			if (model.EditState == EditState.New && string.IsNullOrEmpty(model.Id))
			{
				model.Id = Guid.NewGuid().ToString();
			}
			return base.Update(model);
		}

		protected override List<TabField> _GetFields()
		{
			return new List<TabField>
			{
				new TabField("opID", DbType.String, true, false, true),
				new TabField("GebID", DbType.String),
				new TabField("opKonto", DbType.String),
				new TabField("opBetrag", DbType.Double),
				new TabField("opEigentümer", DbType.Boolean),
				new TabField("opMonat", DbType.String),
				new TabField("opArt", DbType.Byte),
				new TabField("opMahnstufe", DbType.Byte),
				new TabField("opMahndatum", DbType.DateTime),
				new TabField("opFälligdatum", DbType.DateTime),
				new TabField("opSonderbuchung", DbType.Boolean),
				new TabField("Mahnung", DbType.Boolean),
				new TabField("opLastMahndatum", DbType.DateTime),
				new TabField("GebaudekontoId", DbType.Int32),
				new TabField("opZV", DbType.Boolean),
			};
		}

		protected override object[] _ItemToValues(OffenePosten2016 item)
		{
			// Sonstiges is written as a null opArt, and _ValuesToItem maps a null opArt back to
			// Sonstiges, so the value survives a round trip. Every other member is stored as its
			// int value.
			var art = item.Einnahmeart != EinnahmeArt.Sonstiges ? (int?)item.Einnahmeart : null;
			return new object[]
			{
				item.Id,
				item.GebaudeId,
				item.KontoId,
				item.Betrag,
				item.IstEigentümer,
				item.Monat,
				art,
				item.Mahnstufe,
				item.Mahndatum,
				item.FälligAm,
				item.IstSonderbuchung,
				item.IstMahnung,
				item.LastMahndatum,
				item.GebaudekontoId,
				item.InZahlungsverkehrSelektiert
			};
		}

		protected override OffenePosten2016 _ValuesToItem(object[] values)
		{
			// Null dates are read as default(DateTime) and are written back as that value rather
			// than as null; GebaudekontoId alone keeps null.
			var i = 0;
			var result = new OffenePosten2016
			{
				Id = DbTools.GetString(values[i++]),
				GebaudeId = DbTools.GetString(values[i++]),
				KontoId = DbTools.GetString(values[i++]),
				Betrag = DbTools.GetDouble(values[i++]),
				IstEigentümer = DbTools.GetBoolean(values[i++]),
				Monat = DbTools.GetString(values[i++]),
				Einnahmeart = (EinnahmeArt?)DbTools.GetIntNullable(values[i++]) ?? EinnahmeArt.Sonstiges,
				Mahnstufe = DbTools.GetInt(values[i++]),
				Mahndatum = DbTools.GetDateTimeNullable(values[i++]) ?? default(DateTime),
				FälligAm = DbTools.GetDateTimeNullable(values[i++]) ?? default(DateTime),
				IstSonderbuchung = DbTools.GetBoolean(values[i++]),
				IstMahnung = DbTools.GetBoolean(values[i++]),
				LastMahndatum = DbTools.GetDateTimeNullable(values[i++]) ?? default(DateTime),
				GebaudekontoId = DbTools.GetIntNullable(values[i++]),
				InZahlungsverkehrSelektiert = DbTools.GetBoolean(values[i])
			};
			return result;
		}

		protected override string _GetTabName()
		{
			return "OffenePosten";
		}
	}
}
