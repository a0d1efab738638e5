/*
 * Extension methods for strings: line counting and trimming by Environment.NewLine, length limits,
 * a SHA-1 hex digest, lenient parsing to int, double and DateTime, IBAN grouping, cutting at the
 * first digit or ASCII letter, and case-insensitive search and marking. Most methods stand alone.
 * SubstringMaxOhneLineBreak builds on SubstringMax, GetIbanString builds on SplitInParts, and the
 * two version checks forward to VersionString. Null handling differs from method to method: some
 * return null, some return "", and some throw.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Lib.Extensions
{
    public static class StringExtension
    {
        /// <summary>
        /// Splits only on Environment.NewLine, so a lone "\n" is not a line break. Null throws.
        /// </summary>
        public static int ZeilenCount(this string str)
        {
            // An empty string counts as 1 line, and a trailing newline adds an empty last line, so
            // "a\r\nb\r\n" counts 3 where NewLine is "\r\n".
            return str.Split(new[] {Environment.NewLine}, StringSplitOptions.None).Length;
        }

        /// <summary>
        /// maxZeilen 0 gives "". A negative maxZeilen makes count negative, and String.Join then
        /// throws. A null str throws in Split.
        /// </summary>
        public static string GetMaxZeilen(this string str, int maxZeilen)
        {
            string[] zeilen = str.Split(new[] {Environment.NewLine}, StringSplitOptions.None);

            // Example: 5 lines with maxZeilen 3 keeps the first 3.
            int count = zeilen.Length <= maxZeilen ? zeilen.Length : maxZeilen;

            return String.Join(Environment.NewLine, zeilen, 0, count);
        }

        public static int MaxZeichenProZeile(this string str)
        {
            // Gives the length of the longest line, so "ab\r\ncde" gives 3 where NewLine is
            // "\r\n". An empty string gives 0.
            IEnumerable<int> counts = str
                                     .Split(new[] {Environment.NewLine}, StringSplitOptions.None)
                                     .Select(s => s.Length)
                                     .Concat(new[] {0});

            return counts.Max();
        }

        public static string Sha1(this string str)
        {
            // Returns 40 lowercase hex characters of the UTF-8 bytes.
            SHA1 sha1 = new SHA1Managed();

            // A null str throws from Encoding.UTF8.GetBytes.
            byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(str));
            return String.Join("", hash.Select(b => b.ToString("x2")).ToArray());
        }

        public static string SubstringMax(this string str,
                                          int maxLänge)
        {
            // Null passes through. A negative maxLänge on a non-null string makes Substring throw.
            if (str == null || str.Length <= maxLänge)
            {
                return str;
            }

            return str.Substring(0, maxLänge);
        }

        public static string SubstringMaxOhneLineBreak(this string str,
                                                       int maxLänge)
        {
            // Only CRLF pairs become spaces, and this happens before truncating, so each break
            // counts as one character: "ab\r\ncd" with maxLänge 4 gives "ab c".
            string text = str?.Replace("\r\n", " ");
            if (text == null)
            {
                return null;
            }

            return SubstringMax(text,
                                maxLänge);
        }

        public static bool StartsWithEx(this string str, string startString)
        {
            // Uses the culture-sensitive StartsWith overload. A null startString throws when str
            // is not null.
            return str != null && str.StartsWith(startString);
        }

        // CRLF werden noch rausgeholt
        public static string OhneLineBreak(this string str)
        {
            // Also replaces double quotes with single quotes. A lone "\n" stays.
            return str
                  ?.Replace("\r\n", " ")
                  ?.Replace("\"", "'");
        }

        public static string NullIfEmpty(this string str)
        {
            // Whitespace-only strings are kept as they are. Only "" becomes null.
            return String.IsNullOrEmpty(str) ? null : str;
        }

        /// <summary>
        /// This is an iterator, so both argument checks run only when the result is first
        /// enumerated, not at the call. For example, "ABCDEFGHIJ" with 4 yields "ABCD", "EFGH",
        /// "IJ", and "" yields nothing.
        /// </summary>
        public static IEnumerable<string> SplitInParts(this string s,
                                                       int partLength)
        {
            if (s == null)
            {
                throw new ArgumentNullException("s");
            }

            if (partLength <= 0)
            {
                throw new ArgumentException("Part length has to be positive.", "partLength");
            }

            for (int i = 0; i < s.Length; i += partLength)
            {
                yield return s.Substring(i, Math.Min(partLength, s.Length - i));
            }
        }

        /// <summary>
        /// wandelt den pValue in einen Int um
        /// </summary>
        /// <param name="pValue">Zu dekodierender Wert</param>
        /// <returns>Der fertige Int-Wert</returns>
        public static int ToInt(this string pValue)
        {
            // Unparsable input or null gives 0.
            int.TryParse(pValue,
                         out int returnWert);
            return returnWert;
        }

        /// <summary>
        /// Surrounding spaces also make parsing fail, because only AllowDecimalPoint is set.
        /// </summary>
        public static double ToDouble(this string pValue)
        {
            // Only digits and a point are accepted: "-1.5", "1,5" and "1,000" all give 0.
            double.TryParse(pValue,
                            NumberStyles.AllowDecimalPoint,
                            CultureInfo.InvariantCulture,
                            out double returnWert);
            return returnWert;
        }

        public static DateTime ToDateTime(this string pValue)
        {
            // Uses the current culture. A failure gives DateTime.MinValue.
            DateTime.TryParse(pValue,
                              out DateTime returnWert);
            return returnWert;
        }

        /// <summary>
        /// Groups into blocks of four and uppercases with the current culture:
        /// "de89370400440532013000" gives "DE89 3704 0044 0532 0130 00".
        /// </summary>
        public static string GetIbanString(this string s)
        {
            if (s == null)
            {
                return null;
            }

            // Existing spaces are kept, so input should be run through IbanRemoveLeer first.
            var parts = s.SplitInParts(4);
            return string.Join(" ", parts).ToUpper();
        }

        public static string IbanRemoveLeer(this string s)
        {
            return s == null ? null : s.Replace(" ", "");
        }

        public static bool VersionIstKleiner(this string str, string another)
        {
            return VersionString.ErsteIstKleiner(str, another);
        }

        public static bool ErsteGrößer(this string str, string another)
        {
            return VersionString.ErsteGrößer(str, another);
        }

        /// <summary>
        /// Returns the rest of the string from the first digit on, so "Art12b" gives "12b". With no
        /// digit, or null input, it gives "". In .NET, \d also matches non-ASCII Unicode digits.
        /// </summary>
        public static string AbFirstNumber(this string str)
        {
            if (str == null)
            {
                return "";
            }

            var regex = new Regex(@"\d+");
            var r     = regex.Match(str);
            if (r.Success)
            {
                return str.Substring(r.Index);
            }

            return "";
        }

        /// <summary>
        /// Returns the text before the first digit, so "Art12b" gives "Art". With no digit it
        /// returns the whole string, unlike AbFirstNumber.
        /// </summary>
        public static string BisFirstNumber(this string str)
        {
            if (str == null)
            {
                return "";
            }

            var regex = new Regex(@"\d+");
            var r     = regex.Match(str);
            if (r.Success)
            {
                return str.Substring(0, r.Index);
            }

            return str;
        }

        /// <summary>
        /// Only ASCII letters count, so "12ä3b" gives "12ä3". With no letter it returns the whole
        /// string.
        /// </summary>
        public static string BisFirstLetter(this string str)
        {
            if (str == null)
            {
                return "";
            }

            var regex = new Regex("[a-zA-Z]");
            var r     = regex.Match(str);
            if (r.Success)
            {
                return str.Substring(0, r.Index);
            }

            return str;
        }

        /// <summary>
        /// "12ab" gives "ab". With no ASCII letter, or null input, it gives "".
        /// </summary>
        public static string AbFirstLetter(this string str)
        {
            if (str == null)
            {
                return "";
            }

            var regex = new Regex("[a-zA-Z]");
            var r     = regex.Match(str);
            if (r.Success)
            {
                return str.Substring(r.Index);
            }

            return "";
        }

        /// <summary>
        /// An empty toCheck gives true for any non-null source. A null toCheck throws.
        /// </summary>
        public static bool ContainsIgnoreCase(this string source, string toCheck)
        {
            // A null source yields false, because a null int comparison is false.
            return source?.IndexOf(toCheck, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }


        /// <summary>
        /// A null source throws. Substitutions such as "$1" in replacement are expanded.
        /// </summary>
        public static string ReplaceIgnoreCase(this string source,
                                               string      toReplace,
                                               string      replacement)
        {
            // toReplace is a regex pattern and is not escaped.
            return Regex.Replace(source, toReplace, replacement, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Marks every case-insensitive match of suchString in source. Tracing "Ein Test, test"
        /// with "test": the split gives ["Ein ", ", ", ""]. The offset reaches 4, takes "Test",
        /// moves to 8 and then 10, and takes "test". The result is "Ein {{Test}}, {{test}}". An
        /// empty or null source gives "".
        /// </summary>
        public static string SetInKlammern(this string source,
                                           string      suchString)
        {
            if (string.IsNullOrEmpty(source))
            {
                return "";
            }

            var    s          = string.Empty;
            // vergleichs is the running index into source, covering both the split pieces and the
            // matches already passed.
            int    vergleichs = 0;

            // Regex.Escape makes suchString a literal search, unlike ReplaceIgnoreCase, which
            // treats its argument as a pattern.
            string[] strings = Regex.Split(source,
                                           Regex.Escape(suchString),
                                           RegexOptions.IgnoreCase);

            for (int i = 0; i < strings.Length; i++)
            {
                s          += strings[i];
                vergleichs += strings[i].Length;
                if (i < strings.Length - 1)
                {
                    // Wraps each match in {{ }} while keeping the source casing. The offset tracks
                    // the position in source because splitting dropped the matches.
                    s          += "{{" + source.Substring(vergleichs, suchString.Length) + "}}";
                    vergleichs += suchString.Length;
                }
            }

            return s;
        }
    }
}
