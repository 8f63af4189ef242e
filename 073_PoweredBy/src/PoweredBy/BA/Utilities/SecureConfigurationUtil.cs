/*
 * Encrypts or decrypts the connectionStrings section of a given configuration file in place, using
 * the DPAPI protected-configuration provider. Both methods open the file as a mapped exe
 * configuration and change it only when the section's protection state differs from the one
 * requested. They save only modified sections and log the outcome through the caller's logAction.
 * Each runs its body through RetryExecuterBase and returns the bool the executor gives back;
 * inside the body every exception is logged as an error and turned into false.
 */
using System;
using System.Configuration;
using System.IO;
using mireza.Common;
using WixToolset.BootstrapperApplicationApi;

namespace PoweredBy.BA.Utilities
{
    public class SecureConfigurationUtil
    {
        private const string CONNECTION_STRING_SECTION_NAME = "connectionStrings";
        /// <summary>
        /// Name of the DPAPI-based provider that the .NET machine configuration registers by
        /// default.
        /// </summary>
        private const string PROTECTION_PROVIDER_NAME = "DataProtectionConfigurationProvider";

        public static bool ProtectConfigurationSection(string configFilePath, Action<LogLevel, string> logAction)
        {
            return new RetryExecuterBase(new RetryExecuterManualConfiguration(10, 250, 10000)).Execute(() =>
            {
                try
                {
                    // A missing file is thrown here, so it is logged as an error and returned as
                    // false, unlike in UnProtectConfigurationSection.
                    if (!File.Exists(configFilePath))
                        throw new FileNotFoundException($"Configuration file '{configFilePath}' not found");

                    var configFileMap = new ExeConfigurationFileMap { ExeConfigFilename = configFilePath };
                    Configuration config = ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);
                    ConfigurationSection section = config.GetSection(CONNECTION_STRING_SECTION_NAME);

                    if (!section.SectionInformation.IsProtected)
                    {
                        // ForceSave makes the section be written even though its settings are
                        // unchanged, so the encrypted form actually reaches the file on
                        // Save(Modified).
                        section.SectionInformation.ForceSave = true;
                        section.SectionInformation.ProtectSection(PROTECTION_PROVIDER_NAME);
                        config.Save(ConfigurationSaveMode.Modified);
                        logAction(LogLevel.Standard, $@"Section 'connectionString' protected for configuration '{configFilePath}'");
                    }
                    else
                        logAction(LogLevel.Standard, $@"Section 'connectionString' already protected for configuration '{configFilePath}'");

                    // True covers both a newly protected section and one that was already
                    // protected.
                    return true;
                }
                catch (Exception ex)
                {
                    logAction(LogLevel.Error, $@"Error during attempt protect configuration {ex}");
                    return false;
                }
            }, "Protect Config Section");
        }

        public static bool UnProtectConfigurationSection(string configFilePath, Action<LogLevel, string> logAction)
        {
            return new RetryExecuterBase(new RetryExecuterManualConfiguration(10, 250, 10000)).Execute(() =>
            {
                try
                {
                        // Here a missing file is not treated as an exception: it is logged at
                        // standard level and false is returned directly.
                        if (!File.Exists(configFilePath))
                        {
                        logAction(LogLevel.Standard, $@"Configuration file '{configFilePath}' not found.");
                        return false;
                    }

                    var configFileMap = new ExeConfigurationFileMap { ExeConfigFilename = configFilePath };
                    Configuration config = ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);
                    ConfigurationSection section = config.GetSection(CONNECTION_STRING_SECTION_NAME);

                    // A section that is already plain is left untouched and still counts as
                    // success.
                    if (section.SectionInformation.IsProtected)
                    {
                        // force save of configuration
                        section.SectionInformation.ForceSave = true;
                        section.SectionInformation.UnprotectSection();
                        config.Save(ConfigurationSaveMode.Modified);
                        logAction(LogLevel.Standard, $@"Section 'connectionStrings' unprotected for configuration '{configFilePath}'");
                    }
                    else
                        logAction(LogLevel.Standard, $@"Section 'connectionStrings' already unprotected for configuration '{configFilePath}'");

                    return true;
                }
                catch (Exception ex)
                {
                    logAction(LogLevel.Error, $@"Error during attempt unprotect configuration {ex}");
                    return false;
                }
            }, "Unprotect Config Section");
        }
    }
}
