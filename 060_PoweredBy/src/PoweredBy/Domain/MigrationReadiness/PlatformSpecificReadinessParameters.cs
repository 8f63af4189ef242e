/*
 * Carries the export and import users and groups a readiness check works on; each group key maps
 * to a set of strings.
 */
namespace PoweredBy.Domain.MigrationReadiness;

public class PlatformSpecificReadinessParameters
{
    public HashSet<string> ExportUsers { get; set; }
    
    public HashSet<string> ImportUsers { get; set; }

    public Dictionary<string, HashSet<string>> ExportGroups { get; set; }

    public Dictionary<string, HashSet<string>> ImportGroups { get; set; }
}
