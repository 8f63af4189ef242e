/*
 * Produces reduced copies of a migration configuration for storage or start data, and blanks the
 * Google export service account in place. Both copy methods first deep-copy through a Json.NET
 * round trip, so clearing lists or passwords on the copy leaves the caller's configuration
 * untouched, and then set Sanitize on the copy.
 */
using System.Dynamic;
using System.IO;

namespace mireza.Migration.Core
{
    public static class CoreConfigurationUtils
    {

        /// <summary>
        /// Serializing and then deserializing builds new objects for every member Json.NET writes;
        /// members it skips come back at their defaults.
        /// </summary>
        private static Configuration Duplicate(Configuration configuration)
        {
            Configuration duplicatedConfiguration =
                Newtonsoft.Json.JsonConvert.DeserializeObject<Configuration>(Newtonsoft.Json.JsonConvert.SerializeObject(configuration));
            return duplicatedConfiguration;
        }

        public static Configuration CopyConfigurationForCloudStorage(Configuration configuration)
        {
            Configuration configurationCopy = Duplicate(configuration);

            configurationCopy.Sanitize = true;

            // UserConfigurations is used without a null check, so it must be non-null. Passwords
            // are blanked but the users themselves are kept.
            configurationCopy.UserConfigurations.ForEach(a => a.Password = string.Empty);
            if (configurationCopy.NoneMigratingUserConfigurations!=null)
            {
                configurationCopy.NoneMigratingUserConfigurations.Clear();
            }

            return configurationCopy;
        }

        public static string CopyConfigurationForStartDataAsString(Configuration configuration)
        {
            Configuration configurationCopy = Duplicate(configuration);

            configurationCopy.Sanitize = true;

            configurationCopy.UserConfigurations?.Clear();
            configurationCopy.NoneMigratingUserConfigurations?.Clear();

            using (var memoryStream = new MemoryStream())
            {
                configurationCopy.SaveXml(memoryStream);
                // SaveXml leaves the stream positioned at its end, so it is rewound before the
                // written XML is read back as a string.
                memoryStream.Seek(0, SeekOrigin.Begin);
                using (StreamReader streamReader = new StreamReader(memoryStream))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }

        public static void SanitizePowerShellConfiguration(Configuration configuration)
        {
        }

        /// <summary>
        /// Unlike the copy methods, this changes the passed configuration itself.
        /// </summary>
        public static void SanitizeGoogleExportServiceAccount(Configuration configuration)
        {
            configuration.ExportGoogleServiceAccountEmail = string.Empty;
            configuration.ExportGoogleCertificatePath = string.Empty;
        }


    }
}
