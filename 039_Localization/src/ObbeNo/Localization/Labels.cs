using System.Globalization;
using System.Resources;

namespace PoweredBy.Localization.V1.Labels
{
    // Namespace the label resources were generated under; callers import it.
}

namespace PoweredBy.Localization
{
    /// <summary>
    /// Generated-style accessor of the "PoweredBy.Localization.Labels" resource. A name the resource
    /// lacks, or a resource missing from the assembly, gives the name itself, as the localization
    /// provider does for a missing key.
    /// </summary>
    public static class Labels
    {
        private static ResourceManager resourceMan;

        public static ResourceManager ResourceManager =>
            resourceMan ??= new ResourceManager("PoweredBy.Localization.Labels", typeof(Labels).Assembly);

        public static CultureInfo Culture { get; set; }

        private static string Get(string name)
        {
            try
            {
                return ResourceManager.GetString(name, Culture) ?? name;
            }
            catch (MissingManifestResourceException)
            {
                return name;
            }
        }

        public static string Label_DestinationAbbreviation => Get(nameof(Label_DestinationAbbreviation));

        public static string Label_SourceAbbreviation => Get(nameof(Label_SourceAbbreviation));

        public static string ProjectConfigurationDestinationConnectionCreateDefaultDomainMessage => Get(nameof(ProjectConfigurationDestinationConnectionCreateDefaultDomainMessage));

        public static string ProjectConfigurationSourceConnectionCreateDefaultDomainMessage => Get(nameof(ProjectConfigurationSourceConnectionCreateDefaultDomainMessage));

        public static string ProjectConfigurationTooManyConflictsMessage => Get(nameof(ProjectConfigurationTooManyConflictsMessage));
    }
}

namespace PoweredBy.Localization.Resources
{
    // Namespace of the generated resource accessors; callers alias it.
}
