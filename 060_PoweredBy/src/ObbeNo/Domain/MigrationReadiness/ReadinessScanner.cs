/*
 * Builds the validators for a migration readiness scan of one configuration and collects the
 * warnings they report. Settings validators come from SettingsValidatorMapper's list. Each wraps a
 * reflection-based check of one Configuration property: either it is compared with a freshly
 * constructed default Configuration, or it is required to be non-empty. Other builders wrap domain
 * item collection, address replacement checks and Google Drive checks. Every validator built here
 * gets a ValidateCompleted handler that ORs its warnings into the shared Warnings property, so
 * Warnings holds only warnings from validators that have completed. ResultsPath is fixed at
 * construction and passed to the rule objects that need a results folder.
 */
using MelveVia;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Common.MigrationReadiness;
using mireza.Migration.Core;
using mireza.Migration.Core.DomainItems;
using mireza.Migration.Google.DriveReadiness;
using NLog;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.MigrationReadiness.DomainItems;
using PoweredBy.Domain.MigrationReadiness.DomainReplacement;
using PoweredBy.Domain.MigrationReadiness.Validators;
using PoweredBy.Localization;
using PoweredBy.Localization.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace PoweredBy.Domain.MigrationReadiness
{
    public class ReadinessScanner : IReadinessScanner
    {
        private static readonly Logger _logger = LogManager.GetLogger(nameof(ReadinessScanner));

        public string ResultsPath { get; }
        /// <summary>
        /// Accumulated flags from completed validators; only AddWarning sets it, and flags are
        /// added but never removed.
        /// </summary>
        public MigrationReadinessWarning Warnings { get; private set; }
        public Configuration Configuration { get; }
        public IMigrationReadinessRepository ReadinessRepository { get; }
        
        private readonly ILocalizationProvider _localizationProvider;
        private readonly bool _configIsStandard;
        private readonly Guid _configurationId;
        private readonly IDomainItemsCollectorFactory _domainItemsCollectorFactory;

        public ReadinessScanner(Guid configurationId, Configuration configuration, ILocalizationProvider localizationProvider, IMigrationReadinessRepository migrationReadinessRepository, IDomainItemsCollectorFactory domainItemsCollectorFactory)
        {
            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _localizationProvider = localizationProvider ?? throw new ArgumentNullException(nameof(localizationProvider));
            ReadinessRepository = migrationReadinessRepository ?? throw new ArgumentNullException(nameof(migrationReadinessRepository));
            _domainItemsCollectorFactory = domainItemsCollectorFactory ?? throw new ArgumentNullException(nameof(domainItemsCollectorFactory));

            // Evaluated once with the current UTC time, so every validator and rule object built
            // by this scanner shares the same results folder.
            ResultsPath = Configuration.StorageContext.GetMigrationReadinessScanResultsFolder(Configuration.ApplicationName, DateTime.UtcNow);
            _configurationId = configurationId;
            // Compares the given id with StandardConfigID; only the standard configuration keeps
            // the UseDefaultGroupMaxRecipients settings check.
            _configIsStandard = _configurationId == new Guid(Configuration.StandardConfigID);
        }
                
        #region Tests

        /// <summary>
        /// Turns each mapped setting context into a SettingsValidator whose check runs only when
        /// the validator calls the supplied lambda. The lambda reads the property through the
        /// PropertyInfo held in ConfigurationProperties.
        /// </summary>
        public IList<IMigrationReadinessValidator> BuildSettingsValidators()
        {
            var validators = new List<IMigrationReadinessValidator>();
            var settingsList = SettingsValidatorMapper.GetSettingsValidationContext(Configuration);

            if (!_configIsStandard)
            {
                // Drops the UseDefaultGroupMaxRecipients entry before the loop, so no validator is
                // built for it on non-standard configurations.
                settingsList.Remove(settingsList.FirstOrDefault(c => c.ConfigurationPropertyName == nameof(Configuration.UseDefaultGroupMaxRecipients)));
            }

            // A fresh Configuration supplies the default value of each property; DefaultSettings
            // checks compare the scanned configuration against it.
            var maxMembersDefaultConfiguration = new Configuration();

            foreach (var setting in settingsList)
            {
                // Settings whose property name has no entry in ConfigurationProperties are skipped
                // silently.
                if (SettingsValidatorMapper.ConfigurationProperties.ContainsKey(setting.ConfigurationPropertyName))
                {
                    var msg = Localize(setting.Message);

                    var prop = SettingsValidatorMapper.ConfigurationProperties[setting.ConfigurationPropertyName];
                    var migrationReadinessAttribute = prop.GetCustomAttribute<MigrationReadinessAttribute>();
                    // Prefix is the localized SettingPrefix from the property's attribute, or the
                    // generic settings prefix when the attribute is absent, then the suffix, then
                    // the setting name. The name goes through LocalizeSetting, so it is looked up
                    // without the "Label." key prefix.
                    var messagePrefix = Localize(migrationReadinessAttribute?.SettingPrefix ?? MigrationReadinessTests.Text_Settings_Prefix) + MigrationReadinessTests.Text_Settings_Suffix + LocalizeSetting(setting.SettingName);

                    switch (setting.ValidateType)
                    {
                        case ValidateType.DefaultSettings:
                            // The default value is read now, while the current setting is read
                            // later inside CheckSettings. The foreach variable is per-iteration,
                            // so each lambda keeps its own prop and msg.
                            validators.Add(new SettingsValidator(() => CheckSettings(prop, prop.GetValue(maxMembersDefaultConfiguration), msg), setting.Order, messagePrefix, setting.ValidatorType));
                            break;
                        case ValidateType.Required:
                            validators.Add(new SettingsValidator(() => NotNullSettings(prop, msg), setting.Order, messagePrefix, setting.ValidatorType));
                            break;
                        // Unknown validate types are logged and produce no validator, so the
                        // returned list can be shorter than the settings list.
                        default:
                            _logger.Warn("Invalid ValidateType for SettingValidationContext to ReadinessScanner: {0}", Enum.GetName(typeof(ValidateType), setting.ValidateType));
                            break;
                    }
                }
            }

            // Subscribes every validator to warning aggregation before it is returned, so warnings
            // are collected however the caller runs them.
            validators.ForEach(x => RegisterOnValidateCompleted(x));
            return validators;
        }

        public IMigrationReadinessValidator BuildSourceDomainItemsObtainValidator(CancellationToken token, EventHandler<ItemsObtainedEventArgs> handler)
        {
            return GetDomainItemCollectorObtainValidator(PlatformType.Source, token, handler);
        }

        public IMigrationReadinessValidator BuildDestinationDomainItemsObtainValidator(CancellationToken token, EventHandler<ItemsObtainedEventArgs> handler)
        {
            return GetDomainItemCollectorObtainValidator(PlatformType.Destination, token, handler);
        }

        /// <summary>
        /// Returns null instead of throwing when the factory does not support the platform, so
        /// callers of both public builders must handle a null validator.
        /// </summary>
        private IMigrationReadinessValidator GetDomainItemCollectorObtainValidator(PlatformType platformType, CancellationToken token, EventHandler<ItemsObtainedEventArgs> handler)
        {
            try
            {
                var domainItemsCollector = _domainItemsCollectorFactory.BuildDomainItemsCollector(platformType, this.Configuration, token);
                // The caller's handler is attached to the collector before the validator wraps it,
                // so it sees every ItemsObtained event raised during validation.
                domainItemsCollector.ItemsObtained += handler;
                var validator = new ItemsObtainValidator(domainItemsCollector, domainItemsCollector.FormatResultMessageFunc, platformType == PlatformType.Source ? MigrationReadinessTests.Text_GettingSourceData : MigrationReadinessTests.Text_GettingDestinationData);
                RegisterOnValidateCompleted(validator);
                return validator;
            }
            catch (NotSupportedException)
            {
                _logger.Info("GetDomainItemCollectorObtainValidator called with platform {0} is not supported", Enum.GetName(typeof(PlatformType), platformType));
                return null;
            }
        }
        
        public IMigrationReadinessValidator BuildDomainReplacementValidator(HashSet<string> exportUsers, Dictionary<string, HashSet<string>> exportGroups)
        {
            var domainReplacementRules = new DomainReplacementRules(Configuration, ResultsPath);
            // The lambda captures both collections, so the replacement check works on whatever
            // they hold when the validator invokes it, not on their contents at build time.
            IMigrationReadinessValidator domainReplacementValidator = new DomainReplacementValidator(() =>
            {
                return domainReplacementRules.CheckDomainReplacements(exportUsers, exportGroups);
            }, MigrationReadinessTests.Text_CheckingAddressReplacements);

            RegisterOnValidateCompleted(domainReplacementValidator);
            return domainReplacementValidator;
        }

        public IList<IMigrationReadinessValidator> BuildPlatformSpecificValidator(PlatformSpecificReadinessParameters parameters)
        {
            var validators = new List<IMigrationReadinessValidator>();
            // Drive validators are added only when DriveReadinessHelper says the configuration
            // needs them; otherwise the list is empty.
            if (PoweredBy.MasterService.DriveReadiness.DriveReadinessHelper.IsRequiredForConfig(Configuration))
            {
                validators.AddRange(GetGoogleReadinessValidators(parameters));
            }

            return validators;
        }

        #endregion

        #region Helpers

        public string Localize(string key)
        {
            // Keys are looked up with a "Label." prefix, for example "Foo" is fetched as
            // "Label.Foo".
            return _localizationProvider.Get("Label." + key);
        }

        public string LocalizeSectionTitle(ValidatorType validatorType)
        {
            // Reads the LocalizationAttribute from the enum member's field by reflection; the code
            // expects every ValidatorType value passed here to carry that attribute.
            var locAttr = typeof(ValidatorType).GetField(Enum.GetName(typeof(ValidatorType), validatorType)).GetCustomAttribute<LocalizationAttribute>();
            return Localize(locAttr.NameKey);
        }

        private string LocalizeSetting(string key)
        {
            return _localizationProvider.Get(key);
        }

        /// <summary>
        /// Builds the Drive checks in a fixed order and groups them by section number. The first
        /// four checks share section 1, and each later check gets its own section, from 2 up to 7
        /// for group membership.
        /// </summary>
        private IList<IMigrationReadinessValidator> GetGoogleReadinessValidators(PlatformSpecificReadinessParameters driveReadinessParameters)
        {
            var driveReadinessValidationRules = new DriveReadinessValidationRules(Configuration, ResultsPath);

            var validators = new List<IMigrationReadinessValidator>();
            var sectionOrder = 1;

            // Parameterless rule methods are passed as method groups; checks that need user or
            // group lists are wrapped in lambdas that read the parameters object when run.
            validators.Add(new GoogleDriveValidator(driveReadinessValidationRules.CheckConflictedMigrationSettings, sectionOrder, MigrationReadinessTests.Text_CheckingConflictedSettings));
            // External Sharing is combined validation
            validators.Add(new GoogleDriveValidator(() => driveReadinessValidationRules.CheckDriveSharing(true), sectionOrder, string.Format(MigrationReadinessTests.ExternalSharing_Testing, Labels.Label_SourceAbbreviation)));
            validators.Add(new GoogleDriveValidator(() => driveReadinessValidationRules.CheckDriveSharing(false), sectionOrder, string.Format(MigrationReadinessTests.ExternalSharing_Testing, Labels.Label_DestinationAbbreviation)));
            validators.Add(new GoogleDriveValidator(driveReadinessValidationRules.CheckDriveSharingPolicyMismatch, sectionOrder, MigrationReadinessTests.SharingPolicy_Testing));

            sectionOrder++;
            validators.Add(new GoogleDriveValidator(driveReadinessValidationRules.CheckSameUserMigration, sectionOrder, MigrationReadinessTests.Text_CheckingSameUserMigration));

            sectionOrder++;
            validators.Add(new GoogleDriveValidator(() => driveReadinessValidationRules.CheckUserList(driveReadinessParameters.ExportUsers), sectionOrder, MigrationReadinessTests.Text_CheckingUserList));

            sectionOrder++;
            validators.Add(new GoogleDriveValidator(() => driveReadinessValidationRules.CheckExtraUserListEntries(driveReadinessParameters.ImportUsers), sectionOrder, MigrationReadinessTests.Text_CheckingUserListExtras));

            sectionOrder++;
            validators.Add(new GoogleDriveValidator(() => driveReadinessValidationRules.CheckUsers(driveReadinessParameters.ExportUsers, driveReadinessParameters.ImportUsers), sectionOrder, MigrationReadinessTests.Text_CheckingUsers));

            sectionOrder++;
            validators.Add(new GoogleDriveValidator(() => driveReadinessValidationRules.CheckGroups(driveReadinessParameters.ExportGroups, driveReadinessParameters.ImportGroups), sectionOrder, MigrationReadinessTests.Text_CheckingGroups));

            sectionOrder++;
            validators.Add(new GoogleDriveValidator(() => driveReadinessValidationRules.CheckGroupMembership(driveReadinessParameters.ExportGroups, driveReadinessParameters.ImportGroups), sectionOrder, MigrationReadinessTests.Text_CheckingGroupMembers));

            validators.ForEach(x => RegisterOnValidateCompleted(x));

            return validators;
        }

        /// <summary>
        /// Compares the configuration's current property value with the supplied default using a
        /// strategy picked by property type. A type not matched below keeps the always-true check
        /// and so always passes.
        /// </summary>
        private BaseValidateResult CheckSettings(PropertyInfo prop, object setting, string testMessage)
        {
            var validateResult = new BaseValidateResult();
            var settingValue = prop.GetValue(this.Configuration);

            Func<bool> checkSetting = () => { return true; };

            if (prop.PropertyType.IsValueType)
            {
                checkSetting = () =>
                {
                    // Value types are compared with boxed Equals, for example an int 5 equals a
                    // boxed default of 5.
                    return settingValue.Equals(setting);
                };
            }
            else if (prop.PropertyType == typeof(string))
            {
                checkSetting = () =>
                {
                    // Null and empty count as equal, so "" against null passes; otherwise "ABC"
                    // against "abc" also passes because the comparison ignores case.
                    if (String.IsNullOrEmpty(settingValue as string) && String.IsNullOrEmpty(setting as string))
                    {
                        return true;
                    }
                    else
                    {
                        return String.Compare(settingValue?.ToString(), setting?.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0;
                    }
                };
            }
            else if (prop.PropertyType == typeof(List<string>))
            {
                checkSetting = () =>
                {
                    return CheckSettingStringLstContents(settingValue as List<string>, setting as List<string>);
                };
            }
            else if (prop.PropertyType == typeof(List<int>))
            {
                checkSetting = () =>
                {
                    return CheckSettingIntLstContents(settingValue as List<int>, setting as List<int>);
                };
            }
            else if (prop.PropertyType == typeof(List<NameValueStringPair>))
            {
                checkSetting = () =>
                {
                    return CheckSettingNameValueStringPairLstContents(settingValue as List<NameValueStringPair>, setting as List<NameValueStringPair>);
                };
            }

            if (checkSetting())
            {
                validateResult.Success = true;
                validateResult.Status = TestStatus.Success;
                validateResult.Message = testMessage;
            }
            else
            {
                // On a mismatch Success stays false and the message is still the test message.
                validateResult.Status = default(TestStatus);
                validateResult.Message = testMessage;
            }

            return validateResult;
        }

        /// <summary>
        /// Both null counts as equal, and exactly one null as different. Otherwise the lists match
        /// when neither has an item that the other lacks under NameValueStringPairComparer.
        /// </summary>
        private bool CheckSettingNameValueStringPairLstContents(List<NameValueStringPair> dest, List<NameValueStringPair> source)
        {
            if (dest == null)
            {
                return source == null;
            }

            if (source == null)
            {
                return false;
            }

            var compare = new NameValueStringPairComparer(true);

            // Except yields distinct items, so order and duplicates do not affect the result.
            var missingSourceItems = dest.Except(source, compare);
            var missingDestItems = source.Except(dest, compare);

            if (missingSourceItems.Count() == 0 && missingDestItems.Count() == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Entries are trimmed and lower-cased before a set comparison. For example [" A ", "b"]
        /// matches ["a", "B", "b"], because duplicates and order are ignored; null entries stay
        /// null and match each other.
        /// </summary>
        private bool CheckSettingStringLstContents(List<string> dest, List<string> source)
        {
            if (dest == null)
            {
                return source == null;
            }

            if (source == null)
            {
                return false;
            }

            var destLst = dest.Select(x => x?.Trim().ToLower());
            var sourceLst = source.Select(x => x?.Trim().ToLower());

            var missingSourceItems = destLst.Except(sourceLst);
            var missingDestItems = sourceLst.Except(destLst);

            if (missingSourceItems.Count() == 0 && missingDestItems.Count() == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Set comparison of ints: [1, 2, 2] matches [2, 1], and [1] against [1, 3] fails because 3
        /// is missing from the first list.
        /// </summary>
        private bool CheckSettingIntLstContents(List<int> dest, List<int> source)
        {
            if (dest == null)
            {
                return source == null;
            }

            if (source == null)
            {
                return false;
            }

            var missingSourceItems = dest.Except(source);
            var missingDestItems = source.Except(dest);

            if (missingSourceItems.Count() == 0 && missingDestItems.Count() == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Only string properties can fail this check, when the value is null or empty; a property
        /// of any other type always reports success.
        /// </summary>
        private BaseValidateResult NotNullSettings(PropertyInfo prop, string testMessage)
        {
            var validateResult = new BaseValidateResult
            {
                Success = true,
                Status = TestStatus.Success,
                Message = testMessage
            };

            var setting = prop.GetValue(Configuration);
            if(prop.PropertyType == typeof(string))
            {
                if(setting == null || String.IsNullOrEmpty(setting.ToString()))
                {
                    validateResult.Success = false;
                    validateResult.Status = TestStatus.Failed;
                    validateResult.Message = testMessage;
                }
            }
            return validateResult;
        }

        /// <summary>
        /// Attaches a handler that merges each completion's warnings into Warnings. A null args is
        /// ignored, and exceptions are logged rather than passed back to the validator that raised
        /// the event.
        /// </summary>
        private void RegisterOnValidateCompleted(IMigrationReadinessValidator readinessValidator)
        {
            readinessValidator.ValidateCompleted += (sender, args) =>
            {
                try
                {
                    _logger.Debug("OnValidationCompleted {0}", args);
                    if (args != null)
                    {
                        AddWarning(args.Warnings);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Error processing validation OnValidationCompleted");
                }
            };
        }

        /// <summary>
        /// Warnings from separate validators combine by bitwise OR; when the current value is None
        /// the new flags are assigned directly.
        /// </summary>
        private void AddWarning(MigrationReadinessWarning newWarning)
        {
            if (this.Warnings == MigrationReadinessWarning.None)
            {
                this.Warnings = newWarning;
            }
            else
            {
                this.Warnings = this.Warnings | newWarning;
            }
        }

        #endregion
    }
}
