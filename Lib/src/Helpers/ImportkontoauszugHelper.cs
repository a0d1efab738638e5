/*
 * Converts bank statement import data into the application's statement types. It derives an IBAN
 * from an identification code, copies a view model into a KontoauszugPosition, and merges
 * statements per IBAN.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DDBAC.Net;
using Lib.Annotations;
using Lib.Extensions;
using Lib.Model;
using Lib.ViewModels;

namespace Lib.Helpers
{
	public static class ImportkontoauszugHelper
	{
		public static string GetIbanAusIdentificationCode(string identificationCode)
		{
			// Identificationcode = BLZ + '/' + Kontonummer
			//bei Kartenverfahren bekommen wir eine bestimmte vom Handler generierte TechnischesKontonummer.
			//Diese ist wie IBAN formatiert.

			string ibanErgebnis = null;
			if (!string.IsNullOrEmpty(identificationCode))
			{
				// The code must contain exactly one slash. Otherwise, or when the account part is
				// empty, null is returned.
				string[] strs = identificationCode.Split('/');
				if (strs.Length == 2)
				{
					// erste Teil = blz
					string blz = strs[0].Trim();
					// zweite Teil = kontonummer
					string kontonummer = strs[1].Trim();
					if (!string.IsNullOrEmpty(kontonummer))
					{
						// A leading letter means the account part is already in IBAN form, so it
						// is passed through unchanged. Digits are turned into a German IBAN from
						// bank code and account number.
						if (char.IsLetter(kontonummer[0]))
						{
							// schon iban
							ibanErgebnis = kontonummer;
						}
						else
						{
							BlzInfo util = new DDBAC.Net.BlzInfo();
							ibanErgebnis = util.GenerateIBAN("DE", blz, kontonummer, "", "");
						}
					}
				}
			}
			return ibanErgebnis;
		}

		[NotNull]
		public static KontoauszugPosition Konvertiere([NotNull] ImportKontoauszugViewModel model)
		{
			// The text fields go through SubstringMax with the limits 34, 255, 11 and 54.
			return new KontoauszugPosition
			{
				Iban = model.Iban.SubstringMax(34),
				Buchungsdatum = model.Buchungsdatum,
				Zahlungsdatum = model.Zahlungsdatum,
				BusinessCode = model.BusinessCode,
				Verwendungszweck = model.Verwendungszweck.SubstringMax(255),
				Betrag = model.Betrag,
				Bic = model.Bic.SubstringMax(11),
				Inhaber = model.Inhaber.SubstringMax(54)
			};
		}

		[NotNull]
		public static List<Kontoauszug> GruppiereProIban([NotNull] List<Kontoauszug> list)
		{
			List<Kontoauszug> ergebnis = null;
			// With zero or one statement, the input list itself is returned.
			if (list.Count > 1)
			{
				// Each IBAN becomes one statement spanning its earliest Von to its latest Bis. The
				// old balance is taken from the statement starting at that Von, and the new
				// balance from the one ending at that Bis. Two consecutive statements thus merge
				// into one with the first's old balance and the second's new balance.
				ergebnis = list.GroupBy(kontoazsüge => new { kontoazsüge.Iban }, kontoazsüge => new { Auszug = kontoazsüge }).Select(g => new Kontoauszug
				{
					Iban = g.Key?.Iban,
					Von = g.Min(p => p.Auszug.Von),
					Bis = g.Max(p => p.Auszug.Bis)
				})
				.ToList();

				foreach (var kontoauszug in ergebnis)
				{
					// alterstand holen
					Kontoauszug alterKontoAuszug = list.Find(x => x != null && x.Iban == kontoauszug.Iban && x.Von == kontoauszug.Von);
					if (alterKontoAuszug == null)
					{
						// Thrown when no statement for the IBAN starts exactly at the group's
						// earliest Von.
						throw new NullReferenceException("first");
					}
					kontoauszug.KontostandAlt = alterKontoAuszug.KontostandAlt;
					// neustand holen
					Kontoauszug neuKontoAuszug = list.Find(x => x != null && x.Iban == kontoauszug.Iban && x.Bis == kontoauszug.Bis);
					if (neuKontoAuszug == null)
					{
						throw new NullReferenceException("last");
					}
					kontoauszug.KontostandNeu = neuKontoAuszug.KontostandNeu;
				}
			}
			else
			{
				ergebnis = list;
			}

			return ergebnis;
		}
	}
}
