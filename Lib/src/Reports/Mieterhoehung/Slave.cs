/*
 * Serializable report row that wraps one Mieterhöhung record and exposes its amounts, dates and
 * text read-only. It adds settable account, manager, address and flat objects, which
 * MieterhöhungTask fills, along with strings derived from them for the letter.
 */
using System;
using Lib.Annotations;

namespace Lib.Reports.Mieterhoehung
{
	[Serializable()]
	public class Slave
	{
		/// <summary>
		/// The source of every value property below; it is set once in the constructor and cannot
		/// be replaced.
		/// </summary>
		[NotNull] private readonly Model.Mieterhöhung _mieterhöhung;

		public Slave([NotNull] Model.Mieterhöhung mieterhöhung)
		{
			_mieterhöhung = mieterhöhung;
		}

	    public double MieteAlt
	    {
	        get { return _mieterhöhung.MieteAlt; }
	    }
		public double MieteNeu
		{
            get { return _mieterhöhung.MieteNeu; }
		}

		public DateTime Erhöhungsdatum
		{
            get { return _mieterhöhung.Erhöhungsdatum; }
		}

		public DateTime Zustimmungsdatum
		{
            get { return _mieterhöhung.Zustimmungsdatum; }
		}

		public string Text => _mieterhöhung.Text;

        public DateTime DatumSchreiben
		{
            get { return _mieterhöhung.DatumSchreiben; }
		}

		/// <summary>
		/// Returns an empty string when no address has been assigned, so callers never receive null
		/// from this property.
		/// </summary>
		public string Briefanrede
		{
			get
			{
				if (Adresse != null)
				{
					return Adresse.Briefanrede;
				}
				return "";
			}
		}

		public string BriefanredeReport
		{
			get { return Briefanrede; }
		}

		public Bankkonto? Bankkonto { get; set; }

		public Verwalter? Verwalter { get; set; }

		public Adresse? Adresse { get; set; }

		public Wohnung? Wohnung { get; set; }

		/// <summary>
		/// Null parts concatenate as empty text, so a row without an account gives "Bankverbindung:
		/// ¶BIC:  IBAN: "; the ¶ character separates the bank name from the BIC/IBAN part.
		/// </summary>
		public string Bankkontobezeichnung => "Bankverbindung: " + Bankkonto?.Institut + "¶BIC: " + Bankkonto?.Bic + " IBAN: " + Bankkonto?.Iban;

		/// <summary>
		/// Fixed value, independent of the wrapped record.
		/// </summary>
		public string Währung => "EUR";
	}
}
