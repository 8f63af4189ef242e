/*
 * A WPF validation rule that accepts only non-empty strings: null, empty and non-string values
 * fail with ErrorMessage, which starts out as an empty string.
 */
using System.Globalization;
using System.Windows.Controls;

namespace PoweredBy.Web.Helpers
{
    public class RequiredField : ValidationRule
    {
        private string _errorMessage;

        public RequiredField()
        {
            ErrorMessage = string.Empty;
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var isValid = !string.IsNullOrEmpty(value as string);
            return new ValidationResult(isValid, isValid ? null : ErrorMessage);
        }
    }
}
