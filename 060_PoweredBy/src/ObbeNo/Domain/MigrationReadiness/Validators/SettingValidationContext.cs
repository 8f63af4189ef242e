/*
 * Carries one setting to be checked: its Configuration property name, localization key, message,
 * check kind, validator group and group order.
 */
using mireza.Common.MigrationReadiness;

namespace PoweredBy.Domain.MigrationReadiness.Validators;

public class SettingValidationContext
{
    public int Order { get; set; }
    public string ConfigurationPropertyName { get; set; }
    public string SettingName { get; set; }
    public string Message { get; set; }
    public ValidatorType ValidatorType { get; set; }
    public ValidateType ValidateType { get; set; }
}
