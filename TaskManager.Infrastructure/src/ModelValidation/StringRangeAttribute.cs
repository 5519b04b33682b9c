/*
 * Validation attribute that accepts a value only when its ToString() text exactly matches one of
 * AllowedValues, with case counting. A null value always passes. A null AllowedValues list rejects
 * every non-null value.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace TaskManager.Infrastructure.ModelValidation
{
    public class StringRangeAttribute : ValidationAttribute
    {
        public string[] AllowedValues { get; set; }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (value == null) 
                return ValidationResult.Success;

            if (AllowedValues?.Any(x => x == value.ToString()) == true)
                return ValidationResult.Success;

            // For example, AllowedValues {"a","b"} rejects "A" with "Allowed values: a, b", unless
            // ErrorMessage is set.
            return new ValidationResult(ErrorMessage ?? "Allowed values: " + string.Join(", ", AllowedValues ?? new []{"No allowed values found"}));
        }
    }
}
