// Stand-in for the banking component's bank-code tools (DDBAC.Net.BlzInfo, BACBankInfo): IBAN and
// BIC checks, German IBANs built from bank code and account number (ISO 7064 mod 97-10), and look-ups
// in the bank directory. The directory is the Bundesbank's bank code file (fixed columns) read from
// "blz.txt" beside this assembly; without that file no bank is found.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DDBAC.Net
{
    public class BlzInfo
    {
        public static bool IsValidIBAN(string iban)
        {
            iban = Bereinigt(iban);
            if (!Regex.IsMatch(iban, "^[A-Z]{2}[0-9]{2}[A-Z0-9]{11,30}$")) return false;
            if (iban.StartsWith("DE") && iban.Length != 22) return false;
            return Mod97(iban.Substring(4) + iban.Substring(0, 4)) == 1;
        }

        public static bool IsValidBIC(string bic)
        {
            return Regex.IsMatch(Bereinigt(bic), "^[A-Z]{6}[A-Z0-9]{2}([A-Z0-9]{3})?$");
        }

        /// <summary>
        /// BIC of the bank of a German IBAN from the bank directory, or null. blzVeraltet tells
        /// whether the directory marks the bank code as deleted.
        /// </summary>
        public string FindBIC(string iban, ref bool blzVeraltet)
        {
            iban = Bereinigt(iban);
            if (!IsValidIBAN(iban) || !iban.StartsWith("DE")) return null;
            var bank = BACBankInfo.FindByBlz(iban.Substring(4, 8));
            if (bank == null) return null;
            blzVeraltet = bank.Geloescht;
            return string.IsNullOrEmpty(bank.Bic) ? null : bank.Bic;
        }

        /// <summary>
        /// IBAN from country, bank code and account number; branch code and national check digits
        /// follow the bank code where a country has them. German account numbers are filled to ten
        /// digits. Gives "" when the parts don't make an account.
        /// </summary>
        public string GenerateIBAN(string land, string bankCode, string kontoNr, string branchCode, string nationalCheckDigits)
        {
            land = Bereinigt(land);
            bankCode = Bereinigt(bankCode);
            kontoNr = Bereinigt(kontoNr);
            if (land == "DE")
            {
                if (!Regex.IsMatch(bankCode, "^[0-9]{8}$") || !Regex.IsMatch(kontoNr, "^[0-9]{1,10}$") || kontoNr.Trim('0').Length == 0) return "";
                kontoNr = kontoNr.PadLeft(10, '0');
            }
            var bban = bankCode + Bereinigt(branchCode) + Bereinigt(nationalCheckDigits) + kontoNr;
            if (!Regex.IsMatch(land, "^[A-Z]{2}$") || !Regex.IsMatch(bban, "^[A-Z0-9]{11,30}$")) return "";
            var pruefziffer = 98 - Mod97(bban + land + "00");
            return land + pruefziffer.ToString("00") + bban;
        }

        internal static string Bereinigt(string s) => (s ?? "").Replace(" ", "").Trim().ToUpperInvariant();

        private static int Mod97(string s)
        {
            var rest = 0;
            foreach (var c in s)
            {
                foreach (var z in char.IsDigit(c) ? (c - '0').ToString() : (c - 'A' + 10).ToString())
                {
                    rest = (rest * 10 + (z - '0')) % 97;
                }
            }
            return rest;
        }
    }

    public class BACBankInfo
    {
        private static List<BACBankInfo> _verzeichnis;

        public string Blz { get; private set; }
        public string Bankname { get; private set; }
        public string Ort { get; private set; }
        public string Bic { get; private set; }
        internal bool Geloescht { get; private set; }
        private bool Hauptstelle { get; set; }

        /// <summary>The bank's main record for a bank code, or null.</summary>
        public static BACBankInfo FindByBlz(string blz)
        {
            blz = BlzInfo.Bereinigt(blz);
            return Verzeichnis().FirstOrDefault(b => b.Blz == blz && b.Hauptstelle);
        }

        /// <summary>Banks with this BIC whose name or place holds ortOderName (empty: all).</summary>
        public static List<BACBankInfo> FindBank(string bic, string ortOderName)
        {
            bic = BlzInfo.Bereinigt(bic);
            return Verzeichnis().Where(b => b.Bic == bic && (string.IsNullOrEmpty(ortOderName)
                                                             || b.Bankname.IndexOf(ortOderName, StringComparison.OrdinalIgnoreCase) >= 0
                                                             || b.Ort.IndexOf(ortOderName, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
        }

        private static List<BACBankInfo> Verzeichnis()
        {
            if (_verzeichnis != null) return _verzeichnis;
            var liste = new List<BACBankInfo>();
            var datei = Path.Combine(Path.GetDirectoryName(typeof(BACBankInfo).Assembly.Location) ?? "", "blz.txt");
            if (File.Exists(datei))
            {
                // Bundesbank columns: 1-8 bank code, 9 main record, 10-67 name, 68-72 postcode,
                // 73-107 place, 140-150 BIC, 160 marked for deletion.
                foreach (var z in File.ReadAllLines(datei, Encoding.GetEncoding("ISO-8859-1")).Where(z => z.Length >= 160))
                {
                    liste.Add(new BACBankInfo
                    {
                        Blz = z.Substring(0, 8),
                        Hauptstelle = z[8] == '1',
                        Bankname = z.Substring(9, 58).Trim(),
                        Ort = z.Substring(72, 35).Trim(),
                        Bic = z.Substring(139, 11).Trim(),
                        Geloescht = z[159] == '1'
                    });
                }
            }
            return _verzeichnis = liste;
        }
    }
}
