/*
 * Pairs a platform's basic and advanced settings types; BuildMapping captures both generic
 * arguments as Type values.
 */
namespace PoweredBy.Domain.MigrationReadiness.Validators;

public class SettingsMap
{
    public static SettingsMap BuildMapping<TDomain, TDomainAdv>() => new SettingsMap
    {
        Domain = typeof(TDomain),
        DomainAdv = typeof(TDomainAdv)
    };

    public Type Domain { get; set; }

    public Type DomainAdv { get; set; }
}
