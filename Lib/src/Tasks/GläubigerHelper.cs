/*
 * Checks a SEPA creditor identifier. Validate requires 18 characters and splits the value by a
 * regular expression into country code, check digits and the 11-digit national part. It then
 * recomputes the check digits with modulo 97 and compares them with the given ones.
 */
using System;
using System.Text.RegularExpressions;
using Lib.Annotations;

namespace Lib.Tasks
{
    public class GläubigerHelper
    {
        private enum IsoCharMap : int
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

        private static bool HasValidLength([NotNull] string gläubigerId)
        {
            return gläubigerId.Length == 18;
        }

        private static string[] SplitIntoSegments([NotNull] string gläubigerId)
        {
            // 2 letters, 2 digits, a 3-character business code and 11 digits make 18 characters.
            // The business code is not captured, so it never enters the checksum.
            var regex = new Regex(@"^([A-Z]{2})([0-9]{2})[A-Za-z0-9]{3}([0-9]{11})$");
            var match = regex.Match(gläubigerId);

            if (!match.Success)
            {
                return null;
            }

            return new[]
            {
                match.Groups[1].Value,  // ISO Country Code
                match.Groups[2].Value,  // Checksum
                match.Groups[3].Value   // Identifyer Token
            };
        }
        /// <summary>
        /// Builds a number from the national part, then each country letter as its two-digit value,
        /// then "00". It returns 98 minus that number's remainder mod 97. Example: DE with token
        /// 12345678901 gives 12345678901131400. The regex guarantees letters A-Z and digits, so
        /// both parses succeed and the 17 digits fit in a ulong.
        /// </summary>
        private static int CalculateCheckSum([NotNull] string isoCountryCode, string identifierToken)
        {
            Enum.TryParse(isoCountryCode[0].ToString(), out IsoCharMap c1);
            Enum.TryParse(isoCountryCode[1].ToString(), out IsoCharMap c2);

            ulong.TryParse(identifierToken + (int)c1 + (int)c2 + "00", out var checkSum);

            return (int)(98 - checkSum % 97);
        }

        public static bool Validate([NotNull] string gläubigerId)
        {
            if (!HasValidLength(gläubigerId))
            {
                return false;
            }

            var segments = SplitIntoSegments(gläubigerId);

            if (segments == null)
            {
                return false;
            }

            var checkSum = CalculateCheckSum(segments[0], segments[2]);

            Logger.Log($"  checkSum='{checkSum}', istSum={int.Parse(segments[1])}");

            if (checkSum != int.Parse(segments[1]))
            {
                return false;
            }

            return true;
        }

    }
}
