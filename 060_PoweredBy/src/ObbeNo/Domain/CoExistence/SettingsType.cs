/*
 * Marks a setting as belonging to the source (0) or destination (1).
 */
namespace PoweredBy.Domain.CoExistence
{
    public enum SettingsType
    {
        Source = 0,
        Destination = 1
    }
}
