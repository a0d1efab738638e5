/*
 * Checks a creditor identifier's format and its two-digit check number. IsValid matches the text
 * against a pattern through SplitIntoSegments. CalculateCheckSum then recomputes the check digits
 * from the country letters and the 11-digit reference.
 */
using System;
using System.Text.RegularExpressions;
using Lib.Annotations;

namespace Lib.Helpers
{
	public static class GläubigerValidator
	{
		/// <summary>
		/// Validates the identifier based on ISO11649 - Structured creditor reference to remittance information (IBAN only)
		/// </summary>
		public static bool IsValid(string gläbigerId, out string errorMessage)
		{
			errorMessage = null;
			// A null or empty id is accepted: the method returns true and leaves the message null.
			if (!string.IsNullOrEmpty(gläbigerId))
			{
				if (gläbigerId.Length != 18)
				{
					errorMessage = "Gläubiger-ID = '" + gläbigerId + "' ist ungültig!";
				}

				if (errorMessage == null)
				{
					// The regex also enforces the length of 18: 2 capitals, 2 digits, 3
					// alphanumerics and 11 digits. The three middle characters are not captured
					// and do not enter the checksum.
					string[] segments = SplitIntoSegments(gläbigerId);
					if (segments == null || segments[0] == null)
					{
						errorMessage = "Gläubiger-ID = '" + gläbigerId + "' ist ungültig!";
					}
					else if (CalculateCheckSum(segments[0], segments[2]) != int.Parse(segments[1] ?? throw new NullReferenceException("segments[1]")))
					{
						errorMessage = "Gläubiger-ID = '" + gläbigerId + "' ist ungültig!";
					}
				}
			}

			return errorMessage == null;
		}

		private static string[] SplitIntoSegments([NotNull] string gläubigerId)
		{
			/* gläubigerId is split in three segments:
             * 1. segment: 2 charakters - ISO country code of german Bundesbank 
             * 2. segment: 2 number - digest
             * 3. segment: 11 number - referenz of creditor
             */
			Regex reg = new Regex("^([A-Z]{2})([0-9]{2})[A-Za-z0-9]{3}([0-9]{11})$");
			Match match = reg.Match(gläubigerId);
			return !match.Success
				? null
				: new string[3] { match.Groups[1].Value, match.Groups[2].Value, match.Groups[3].Value };
		}

		/// <summary>
		/// see https://en.wikipedia.org/wiki/International_Bank_Account_Number
		/// </summary>
		private static int CalculateCheckSum([NotNull] string isoCountryCode, string identifierToken)
		{
			Enum.TryParse<IsoCharMap>(isoCountryCode[0].ToString(), false, out IsoCharMap first);
			Enum.TryParse<IsoCharMap>(isoCountryCode[1].ToString(), false, out IsoCharMap second);
			// Each country letter becomes its two-digit IsoCharMap value and "00" is appended; the
			// check digits are 98 minus the remainder mod 97. Example: reference 00000000001 with
			// DE gives 1131400, remainder 89, so the expected check digits are 09.
			UInt64.TryParse(identifierToken + ((int)first).ToString() + ((int)second).ToString() + "00", out UInt64 bigNumber);
			return (int)(98 - (bigNumber % 97));
		}

		private enum IsoCharMap
		{
			A = 10,
			B = 11,
			C = 12,
			D = 13,
			E = 14,
			F = 15,
			G = 16,
			H = 17,
			I = 18,
			J = 19,
			K = 20,
			L = 21,
			M = 22,
			N = 23,
			O = 24,
			P = 25,
			Q = 26,
			R = 27,
			S = 28,
			T = 29,
			U = 30,
			V = 31,
			W = 32,
			X = 33,
			Y = 34,
			Z = 35
		}
	}
}
