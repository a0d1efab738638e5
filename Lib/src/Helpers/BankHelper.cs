using System.Text.RegularExpressions;
using DDBAC.Net;
using Lib.Annotations;


namespace Lib.Helpers
{
    public static class BankHelper
    {
        /// <summary>
        /// Prüft ob die Iban gültig ist.
        /// </summary>
        /// <param name="iban">wird `Trim` geprüft</param>
        /// <returns>true wenn die Iban gültig ist</returns>
        public static bool IsIbanValid(string iban)
        {
            // Empty input is rejected before the library call is made.
            if (string.IsNullOrWhiteSpace(iban))
            {
                return false;
            }
            return BlzInfo.IsValidIBAN(iban);
        }

        /// <summary>
        /// Prüft ob der BIC gültig ist.
        /// </summary>
        /// <param name="bic">wird `Trim` geprüft</param>
        /// <returns>true wenn die BIC gültig ist</returns>
        public static bool IsBicValid(string bic)
        {
            if (string.IsNullOrWhiteSpace(bic))
            {
                return false;
            }
            return BlzInfo.IsValidBIC(bic);
        }

        /// <summary>
        /// anhand der Iban lässt sich der BIC finden
        /// </summary>
        /// <param name="iban">wird `Trim` geprüft</param>
        /// <returns>den gefunden BIC</returns>
        public static string GetBicFromIban(string iban)
        {
            string bic = null;
            if (IsIbanValid(iban))
            {
                bool exactMatchFound = false;
                // Whether the match was exact is ignored; any BIC found is returned.
                bic = new BlzInfo().FindBIC(iban, ref exactMatchFound);
            }
            return bic;
        }

        /// <summary>
        /// holt den Banknamen anhand des BIC aus einer internen Liste
        /// Falls der BIC nicht geprüft werden soll, kann er in das Textfeld eingegeben werden ... und wird dann im Katalog gesucht
        /// </summary>
        /// <param name="bic">der BIC</param>
        /// <returns>Banknamen oder null wenn die BIC nich gefunden wurde</returns>
        public static string GetBanknameByBic(string bic)
        {
            string bankname = null;
            if (!string.IsNullOrEmpty(bic))
            {
                // The BIC is first looked up as a bank code. Only an 11-character value falls back
                // to the bank search.
                var bankInfo = BACBankInfo.FindByBlz(bic);
                if (bankInfo != null)
                {
                    bankname = bankInfo.Bankname;
                }
                else if (bic.Length == 11)
                {
                    return FindBank(bic);
                }
            }
            return bankname;
        }

        private static string FindBank(string bic)
        {
            // With several hits, only the first word of the first name is returned, since the
            // names may differ beyond it.
            var foundBanks = BACBankInfo.FindBank(bic, "");
            if (foundBanks != null && foundBanks.Count > 0 && foundBanks[0] != null)
            {
                var banknname = foundBanks[0].Bankname;
                if (foundBanks.Count == 1)
                {
                    return banknname;
                }

                return banknname == null ? null : ErsteWort(banknname);
            }

            return null;
        }

        private static string ErsteWort([NotNull] string s)
        {
            // Example: "Stadt-Sparkasse Nord" gives "Stadt-Sparkasse". Returns an empty string if
            // the name starts with a non-word character.
            var match = Regex.Match(s, @"^([\w\-]+)");
            return match.Value;
        }

        /// <summary>
        /// holt den Banknamen anhand der Iban aus einer internen Liste ...zuerst ein gültigen BIC holen...
        /// </summary>
        /// <param name="iban">die iban</param>
        /// <returns>den Banknamen</returns>
        public static string GetBanknameByIban(string iban)
        {
            string bankname = null;
            if (!string.IsNullOrEmpty(iban) && IsIbanValid(iban))
            {
                var bic = GetBicFromIban(iban);
                if (bic != null)
                {
                    bankname = GetBanknameByBic(bic);
                }
            }
            return bankname;
        }

        /// <summary>
        /// erstell eine Iban-Nummer aus der BLZ (BIC) und der Kontonummer des Auftraggebers 
        /// </summary>
        /// <param name="blz">im Deutschen Bankwesen die Blz => nicht Bic!</param>
        /// <param name="konto">die Kontonummer</param>
        /// <returns></returns>
        public static string GetIban(string blz, string konto)
        {
            var b = new BlzInfo();
            // The country is fixed to Germany.
            return b.GenerateIBAN("DE", blz, konto, "", "");
        }


    }
}
