/*
 * Fails a member that is null or empty while another property on the same object equals a given
 * value. The other property is looked up by name at validation time.
 */
using System.ComponentModel.DataAnnotations;

namespace Agent.Plugins.K8sTopologySync.ValidationAttributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property, AllowMultiple = false)]
    public class RequireIfPropertyHasValueAttribute : ValidationAttribute
    {
        private readonly string _otherPropertyName;
        private readonly object _otherPropertyValue;

        public RequireIfPropertyHasValueAttribute(string otherPropertyName, object otherPropertyValue) : base($"The {{0}} property requires a value if {otherPropertyName} is empty.")
        {
            _otherPropertyName = otherPropertyName;
            _otherPropertyValue = otherPropertyValue;
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // A missing property name throws ArgumentException instead of producing a validation
            // failure.
            var property = validationContext.ObjectType.GetProperty(_otherPropertyName);
            if (property == null)
            {
                throw new ArgumentException($"Property with the {_otherPropertyName} name not found");
            }

            object otherValue = property.GetValue(validationContext.ObjectInstance);
            // Equals is called on the boxed expected value, so the types must match as well as the
            // values; for example, an int 1 does not equal a long 1. Emptiness is judged by
            // ToString, so for a string only null or "" fails.
            if (_otherPropertyValue.Equals(otherValue))
            {
                if (value == null || string.IsNullOrEmpty(value.ToString()))
                {
                    return new ValidationResult(ErrorMessage, new[] { validationContext.MemberName });
                }
            }

            return ValidationResult.Success;
        }
    }
}
