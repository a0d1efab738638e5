/*
 * Accepts a reference number of 1 to 35 characters made only of ASCII letters, digits and ' : ? ,
 * - ( + . ) /, and rejects null or empty input.
 */
using System.Text.RegularExpressions;

namespace Lib.Tasks
{
    public static class ReferencenumberHelper
    {
        public static bool ReferenznumberIstOk(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            // The anchors make the whole string count, so a single space or umlaut anywhere fails
            // the match.
            var regEx = new Regex(@"^[0-9A-Za-z'\:\?,\-\(\+\.\)\/]{1,35}$");
            if (!regEx.IsMatch(value))
            {
                return false;
            }

            return true;
        }
    }
}
