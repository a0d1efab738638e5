/*
 * Holds the recipient or debtor data of one transfer or debit: name, account identifiers and
 * mandate details.
 */
using System;

namespace Lib.ViewModels.frmPayments
{
	public class Empfaenger
	{
		private string _name;
		public string Name
		{
			get => _name;
			// Names longer than 29 characters are cut, e.g. a 35-character name keeps its first
			// 29; null stays null.
			set => _name = value == null ? null : value.Length > 29 ? value.Substring(0, 29) : value;
		}
		
		public string Blz { get; set; }
		public string KontoNr { get; set; }
		public string Iban { get; set; }
		public string Bic { get; set; }
		public DateTime MandatUnterschriebenAm { get; set; }
		public string MandatNr { get; set; }

        public override string ToString()
		{
			return Name + @" " + Iban;
		}
    }
}
