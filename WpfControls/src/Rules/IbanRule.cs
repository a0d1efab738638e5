/*
 * Validates IBAN input. Null, empty or whitespace-only values fail with a fixed message, and a
 * trimmed string that BankHelper.IsIbanValid rejects fails with a message quoting it. Everything
 * else passes, including non-string values.
 */
using System.Globalization;
using System.Windows.Controls;
using Lib.Helpers;

namespace WpfControls.Rules
{
    public class IbanRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = null;
            if (value == null)
            {
                result = new ValidationResult(false, "Iban darf nicht leer sein!");
            }
            else if (value is string iban)
            {
                // Trimming first makes "   " count as empty and keeps padding out of both the
                // check and the error text.
                iban = iban.Trim();

                if (string.IsNullOrEmpty(iban))
                {
                    result = new ValidationResult(false, "Iban darf nicht leer sein!");
                }
                else if (!BankHelper.IsIbanValid(iban))
                {
                    result = new ValidationResult(false, "'" + iban + "' wurde nicht als IBAN erkannt!");
                }
            }
            if (result == null)
            {
                result = ValidationResult.ValidResult;
            }

            return result;
        }
    }
}
