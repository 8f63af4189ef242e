/*
 * View models for choosing PowerShell scripts. Each script carries its text, its run order, and
 * enum classifications, with string forms of those enums for display. It also has a selection flag
 * and the ids of linked scripts. The container sorts scripts into four lists, before and after the
 * overall and per-user migration. It also offers usage-location and license-key choices built from
 * enums, with the picks kept as strings.
 */
using System.Collections.Generic;
using mireza.Common;
using PoweredBy.Common.Models;
using PoweredBy.Localization;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class PowershellScriptViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Script { get; set; }
        public int ExecutionOrder { get; set; }

        public PowershellScriptType? Type { get; set; }

        public PowershellScriptCategory Category { get; set; }

        public PowershellScriptStage Stage { get; set; }

        public PowershellScriptPlatform Platform { get; set; }

        /// <summary>
        /// Type is nullable, so an unset type gives an empty string instead of the name of an enum
        /// value.
        /// </summary>
        public string TypeName => Type.HasValue ? Type.ToString() : string.Empty;
        public string CategoryName => Category.ToString();
        public string StageName => Stage.ToString();
        public string PlatformName => Platform.ToString();

        public bool Selected { get; set; }

        /// <summary>
        /// Not set by any constructor, so it stays null until assigned.
        /// </summary>
        public List<int> LinkedPowershellScriptIds { get; set; }
    }

    public class PowershellViewModel
    {
        public List<PowershellScriptViewModel> BeforeOverallMigration { get; set; }

        public List<PowershellScriptViewModel> BeforeUserMigration { get; set; }

        public List<PowershellScriptViewModel> AfterUserMigration { get; set; }

        public List<PowershellScriptViewModel> AfterOverallMigration { get; set; }

        /// <summary>
        /// Rebuilt from the enum on each read; the chosen key is kept in SelectedUsageLocation.
        /// </summary>
        public List<KeyValuePair<string, string>> UsageLocations => EnumExtensions.ToKeyValuePairs<PoweredBy.Common.Enums.O365UsageLocationEnum>();

        public string SelectedUsageLocation { get; set; }

        public List<KeyValuePair<string, string>> LicenseKeys => EnumExtensions.ToKeyValuePairs<PoweredBy.Common.Enums.O365LicenseKeyEnum>();

        public string SelectedLicenseKey { get; set; }

        /// <summary>
        /// All four lists are created up front, so callers can add scripts to any of them without a
        /// null check.
        /// </summary>
        public PowershellViewModel()
        {
            BeforeOverallMigration = new List<PowershellScriptViewModel>();
            BeforeUserMigration = new List<PowershellScriptViewModel>();
            AfterUserMigration = new List<PowershellScriptViewModel>();
            AfterOverallMigration = new List<PowershellScriptViewModel>();
        }

    }
}
