/*
 * Passes a string value to GläubigerValidator.IsValid and reports the error message the validator
 * supplies when the check fails. Null and non-string values are accepted as valid.
 */
using System.Globalization;
using System.Windows.Controls;
using Lib.Helpers;

namespace WpfControls.Rules
{
    public class GläubigerIdRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = null;

            if (value is string id)
            {
                var valid = GläubigerValidator.IsValid(id, out var errorMsg);
                if (!valid)
                {
                    result = new ValidationResult(false, errorMsg);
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
