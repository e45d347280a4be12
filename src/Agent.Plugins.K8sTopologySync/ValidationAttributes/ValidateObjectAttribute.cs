/*
 * Validates the nested object held by a member with all of its DataAnnotations rules. Any failures
 * are wrapped in one CompositeValidationResult named after the member.
 */
using System.ComponentModel.DataAnnotations;

namespace Agent.Plugins.K8sTopologySync.ValidationAttributes
{
    public class ValidateObjectAttribute : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // A null member passes, so a presence check needs a separate attribute.
            if (value == null)
            {
                return ValidationResult.Success;
            }

            var results = new List<ValidationResult>();
            var context = new ValidationContext(value, null, null);

            Validator.TryValidateObject(value, context, results, true);

            if (results.Count != 0)
            {
                var compositeResults = new CompositeValidationResult(string.Format("Validation for {0} failed!", validationContext.MemberName), new[] { validationContext.MemberName });
                results.ForEach(compositeResults.AddResult);

                return compositeResults;
            }

            return ValidationResult.Success;
        }
    }
}
