/*
 * Runs DataAnnotations validation over all properties of an object and, when a field name is
 * given, keeps only the results that name that field.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Lib.ViewModels
{
    public class EntityValidator
    {
        public static EntityValidationResult Validate<T>(T entity, string fieldName) where T : class
        {
            List<ValidationResult> results = new List<ValidationResult>();
            ValidationContext context = new ValidationContext(entity, null, null);
            // True asks for all property attributes, not just Required; e.g. errors for Name and
            // Pfad with fieldName Pfad leave one result, while an empty name keeps both.
            Validator.TryValidateObject(entity, context, results, true);

            // Filtering result in accordance with what we are looking for
            return new EntityValidationResult(string.IsNullOrEmpty(fieldName) == false
                                                  ? results.Select(item => new { item, errorCount = item.MemberNames.Count(name => name == fieldName) })
                                                           .Where(a => a.errorCount > 0)
                                                           .Select(a => a.item)
                                                           .ToList()
                                                  : results);
        }
    }
}
