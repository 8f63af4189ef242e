/*
 * The kinds of difference a comparison can report: missing or extra.
 */
namespace mireza.Migration.Core.EnvironmentScan
{
    public enum DifferenceType
    {
        Missing,
        Extra
    }
}
