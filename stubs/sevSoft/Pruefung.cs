// Stand-in for the sev.DTA component: the checks of IBAN, BIC and creditor identifier
// (ISO 7064 mod 97-10 check digits) that the SEPA writer makes before a record is taken.
using System.Text.RegularExpressions;

namespace sevSoft
{
    internal static class Pruefung
    {
        internal static string Bereinigt(string s) => (s ?? "").Replace(" ", "").Trim().ToUpperInvariant();

        internal static bool IstIban(string iban)
        {
            iban = Bereinigt(iban);
            if (!Regex.IsMatch(iban, "^[A-Z]{2}[0-9]{2}[A-Z0-9]{11,30}$")) return false;
            if (iban.StartsWith("DE") && iban.Length != 22) return false;
            return Mod97(iban.Substring(4) + iban.Substring(0, 4)) == 1;
        }

        internal static bool IstBic(string bic) => Regex.IsMatch(Bereinigt(bic), "^[A-Z]{6}[A-Z0-9]{2}([A-Z0-9]{3})?$");

        /// <summary>Creditor identifier: country, check digits, business code (not in the check), national id.</summary>
        internal static bool IstGlaeubigerId(string id)
        {
            id = Bereinigt(id);
            if (!Regex.IsMatch(id, "^[A-Z]{2}[0-9]{2}[A-Z0-9]{3}[A-Z0-9]{1,28}$")) return false;
            return Mod97(id.Substring(7) + id.Substring(0, 4)) == 1;
        }

        private static int Mod97(string s)
        {
            int rest = 0;
            foreach (var c in s)
            {
                var wert = char.IsDigit(c) ? (c - '0').ToString() : (c - 'A' + 10).ToString();
                foreach (var z in wert)
                {
                    rest = (rest * 10 + (z - '0')) % 97;
                }
            }
            return rest;
        }
    }
}
