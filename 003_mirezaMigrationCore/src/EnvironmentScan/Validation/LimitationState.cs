/*
 * Limitation reasons with spaced-out values: None 0, naming to size 10–12, permissions 100,
 * invalid 1000.
 */
namespace mireza.Migration.Core.EnvironmentScan.Validation
{
    public enum LimitationState
    {
        None,
        Naming = 10,
        Parents = 11,
        UnknownSize = 12,
        Permissions = 100,
        Invalid = 1000
    }
}
