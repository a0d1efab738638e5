/*
 * Holds application-wide settings and counters in one serializable, bindable object whose setters
 * notify only on change. Invoice numbers are built from a prefix, the last number and a digit
 * count, and they are advanced by raising the stored last number. The backup reminder is driven by
 * BackupInterval and AppStartCount: a nonzero interval switches it on, and the reminder is due
 * once the start count reaches the interval. Browsable(false) hides StringId and the invoice
 * fields from property-grid editors.
 */
using System;
using System.ComponentModel;
using Lib.Enums;
using Lib.ViewModels;

namespace Lib.Model
{
	[Serializable]
	public class Systemdata : EditableViewModel
	{
		[Browsable(false)]
		public string StringId { get; set; }

		#region fields

		private string _währung;
		private string _rechnungsnummerPrefix;
		private int _rechnungnummerLastNr;
		private int _rechnungsnummerAnzahlStellen;
		private bool _belegNrPruefen;
		private double _lastMandatNr;
		private int _mhgZeitraum;
		private double _mhgProzent;
		private string _backupPath;
		private bool _betragsvorgabe;
		private VertragShowType _mieterEigentümerZeigen;
		private int _backupInterval;
		private string _programmVersion;
		private int _appStartCount;
		private string _dbVersion;

		#endregion

		#region Properties

		public string Währung
		{
			get => _währung;
			set
			{
				if (value == _währung) return;
				_währung = value;
				OnPropertyChanged(nameof(Währung));
			}
		}

		[Browsable(false)]
		public string RechnungsnummerPrefix
		{
			get => _rechnungsnummerPrefix;
			set
			{
				if (value == _rechnungsnummerPrefix) return;
				_rechnungsnummerPrefix = value;
				OnPropertyChanged(nameof(RechnungsnummerPrefix));
			}
		}

		[Browsable(false)]
		public int RechnungnummerLastNr
		{
			get => _rechnungnummerLastNr;
			set
			{
				if (value == _rechnungnummerLastNr) return;
				_rechnungnummerLastNr = value;
				OnPropertyChanged(nameof(RechnungnummerLastNr));
			}
		}

		[Browsable(false)]
		public int RechnungsnummerAnzahlStellen
		{
			get => _rechnungsnummerAnzahlStellen;
			set
			{
				if (value == _rechnungsnummerAnzahlStellen) return;
				_rechnungsnummerAnzahlStellen = value;
				OnPropertyChanged(nameof(RechnungsnummerAnzahlStellen));
			}
		}

		public bool BelegNrPruefen
		{
			get => _belegNrPruefen;
			set
			{
				if (value == _belegNrPruefen) return;
				_belegNrPruefen = value;
				OnPropertyChanged(nameof(BelegNrPruefen));
			}
		}

		public string BackupPath
		{
			get => _backupPath;
			set
			{
				if (value == _backupPath) return;
				_backupPath = value;
				OnPropertyChanged(nameof(BackupPath));
			}
		}

		public bool Betragsvorgabe
		{
			get => _betragsvorgabe;
			set
			{
				if (value == _betragsvorgabe) return;
				_betragsvorgabe = value;
				OnPropertyChanged(nameof(Betragsvorgabe));
			}
		}

		public VertragShowType MieterEigentümerZeigen
		{
			get => _mieterEigentümerZeigen;
			set
			{
				if (value == _mieterEigentümerZeigen) return;
				_mieterEigentümerZeigen = value;
				OnPropertyChanged(nameof(MieterEigentümerZeigen));
			}
		}

		public int BackupInterval
		{
			get => _backupInterval;
			set
			{
				if (value == _backupInterval) return;
				_backupInterval = value;
				OnPropertyChanged(nameof(BackupInterval));
			}
		}

		public int AppStartCount
		{
			get => _appStartCount;
			set
			{
				if (value == _appStartCount) return;
				_appStartCount = value;
				OnPropertyChanged(nameof(AppStartCount));
			}
		}

		/// <summary>
		/// Has no backing field of its own; it is read and written through BackupInterval.
		/// Switching on from off sets the interval to 10, and switching on while already on returns
		/// early, so a custom interval such as 25 is kept. Switching off clears both the interval
		/// and the start count. Notifications come only from those two setters.
		/// </summary>
		public bool BackupErinnerungAnzeigen
		{
			get => BackupInterval > 0;
			set
			{
				if (value == BackupErinnerungAnzeigen) return;
				if (value)
				{
					BackupInterval = 10;
				}
				else
				{
					BackupInterval = 0;
					AppStartCount = 0;
				}
			}
		}

		public double LastMandatNr
		{
			get => _lastMandatNr;
			set
			{
				// Uses Equals for the double comparison, so NaN assigned twice counts as
				// unchanged, which == would not.
				if (value.Equals(_lastMandatNr)) return;
				_lastMandatNr = value;
				OnPropertyChanged(nameof(LastMandatNr));
			}
		}

		public int MhgZeitraum
		{
			get => _mhgZeitraum;
			set
			{
				if (value == _mhgZeitraum) return;
				_mhgZeitraum = value;
				OnPropertyChanged(nameof(MhgZeitraum));
			}
		}

		public double MhgProzent
		{
			get => _mhgProzent;
			set
			{
				if (value.Equals(_mhgProzent)) return;
				_mhgProzent = value;
				OnPropertyChanged(nameof(MhgProzent));
			}
		}

		#region db upgrade info

		public string ProgrammVersion
		{
			get => _programmVersion;
			set
			{
				if (value == _programmVersion) return;
				_programmVersion = value;
				OnPropertyChanged(nameof(ProgrammVersion));
			}
		}

		public string DbVersion
		{
			get => _dbVersion;
			set
			{
				if (value == _dbVersion) return;
				_dbVersion = value;
				OnPropertyChanged(nameof(DbVersion));
			}
		}

		#endregion

		#region calculated properties

		/// <summary>
		/// Pads the number with leading zeros to the configured width. For example, prefix "RE",
		/// number 42 and 5 digits give format "D5" and "RE00042". Longer numbers are not cut, so
		/// 123456 gives "RE123456". A null prefix concatenates as empty.
		/// </summary>
		public string RechnungsnummerFormatiert
		{
			get
			{
				var zahl = "D" + RechnungsnummerAnzahlStellen;
				return RechnungsnummerPrefix + RechnungnummerLastNr.ToString(zahl);
			}
		}

		/// <summary>
		/// For example, interval 10 and count 10 give true. Interval 0 gives false through
		/// BackupErinnerungAnzeigen, even though 0 &gt;= 0.
		/// </summary>
		public bool ShowBackupNotification
			=> AppStartCount >= BackupInterval && BackupErinnerungAnzeigen;

		#endregion

		#endregion

		#region Methods

		/// <summary>
		/// Goes through the setter, so RechnungnummerLastNr is notified, but
		/// RechnungsnummerFormatiert is not.
		/// </summary>
		public void RechnungsnummerErhoehen() =>
			RechnungnummerLastNr++;


		#endregion
	}
}
