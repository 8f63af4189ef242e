/*
 * Makes copies of a Configuration by a Json.NET round trip, so edits to a copy leave the caller's
 * object alone. It then strips passwords or user lists from the copy, and the start-data variant
 * returns it as the XML text that SaveXml writes. SanitizeGoogleExportServiceAccount is the
 * exception: it blanks fields on the object passed in, not on a copy.
 */
using System.IO;
using Newtonsoft.Json;

namespace mireza.Migration.Core
{
    public static class CoreConfigurationUtils
    {
        /// <summary>
        /// Only what Json.NET serializes survives the round trip; any member it skips comes back at
        /// its default.
        /// </summary>
        private static Configuration CreateCopy(Configuration o)
        {
            var s = JsonConvert.SerializeObject(o);
            return JsonConvert.DeserializeObject<Configuration>(s);
        }

        /// <summary>A plain deep copy of the configuration, with nothing removed from it.</summary>
        public static Configuration CopyConfiguration(Configuration configuration)
        {
            return CreateCopy(configuration);
        }

        public static Configuration CopyConfigurationForCloudStorage(Configuration configuration)
        {
            var configurationCopy = CreateCopy(configuration);
            configurationCopy.Sanitize = true;
            configurationCopy.UserConfigurations.ForEach(o => { o.Password = string.Empty; });
            configurationCopy.NoneMigratingUserConfigurations?.Clear();
            return configurationCopy;
        }

        public static string CopyConfigurationForStartDataAsString(Configuration configuration)
        {
            var configurationCopy = CreateCopy(configuration);
            configurationCopy.Sanitize = true;
            configurationCopy.UserConfigurations?.Clear();
            configurationCopy.NoneMigratingUserConfigurations?.Clear();

            using (var memoryStream = new MemoryStream())
            {
                configurationCopy.SaveXml(memoryStream);
                // Rewind after writing, or ReadToEnd would start at the end of the stream and
                // return an empty string.
                memoryStream.Seek(0, SeekOrigin.Begin);

                using (var streamReader = new StreamReader(memoryStream))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }

        public static void SanitizeGoogleExportServiceAccount(Configuration configuration)
        {
            configuration.ExportGoogleServiceAccountEmail = string.Empty;
            configuration.ExportGoogleCertificatePath = string.Empty;
        }
    }
}
