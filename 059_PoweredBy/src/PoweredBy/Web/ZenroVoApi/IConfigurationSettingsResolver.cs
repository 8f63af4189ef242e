/*
 * Translates between a migration configuration and API-facing settings objects. It gives the
 * source, destination and general settings, optionally with generated help, builds a configuration
 * from dynamic parameters, validates one into data-annotation results, extracts base64 string
 * files into a string dictionary, and reads boxing settings for either side.
 */
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using mireza.Migration.Core;
using mireza.Migration.Core.TotalStats;

namespace PoweredBy.Web.ZenroVoApi
{

    public enum ResolveSettingsMode
    {
        Create,
        Update
    }

    public interface IConfigurationSettingsResolver
    {
        object GetSourceSettings(Configuration configuration, bool generateHelp = false);

        object GetDestinationSettings(Configuration configuration, bool generateHelp = false);

        object GetGeneralSettings(Configuration configuration, bool generateHelp = false);

        BuildConfigurationResult BuildConfiguration(DynamicConfigurationParameters data);

        IList<ValidationResult> Validate(Configuration configuration);

        IDictionary<string, string> ExtractBase64StringFiles(Configuration configuration);

        BoxingSettings GetSourceBoxingSettings(Configuration configuration);

        BoxingSettings GetDestinationBoxingSettings(Configuration configuration);
    }
}
