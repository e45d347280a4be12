/*
 * Fails null values and values equal to their type's default instance. For example, 0 for int or
 * Guid.Empty fails, while 5 passes. A boxed nullable already has the underlying type, so
 * GetUnderlyingType returns null and the type itself is used.
 */
using System.ComponentModel.DataAnnotations;

namespace Agent.Plugins.K8sTopologySync.ValidationAttributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property, AllowMultiple = false)]
    public class RequireNonDefaultAttribute : ValidationAttribute
    {
        public RequireNonDefaultAttribute() : base("The {0} field requires a non-default value.")
        {
        }

        public override bool IsValid(object value)
        {
            if (value == null)
                return false;

            var type = value.GetType();

            return !Equals(value, Activator.CreateInstance(Nullable.GetUnderlyingType(type) ?? type));
        }
    }
}
