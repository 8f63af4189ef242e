/*
 * Loads one configuration section named "applicationConfiguration" from the config file of
 * OutlookConfig.exe beside the running assembly, once per process in the static constructor, and
 * hands that shared instance out through GetConfiguration. Its properties read and write the
 * section's attributes as strings, converting where needed.
 */
using System;
using System.IO;
using System.Reflection;
using System.Configuration;

namespace CloudConfig
{
    public class ApplicationConfiguration : ConfigurationSection
    {
        #region Singleton instance

        static readonly ApplicationConfiguration _instance;
    
        static string GetBinDirectoryPath()
        {
            // CodeBase is a file URI, so the path is unescaped, and the fragment is appended
            // because a '#' in a folder name would otherwise be split off into it.
            UriBuilder uri = new System.UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            var path = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path + uri.Fragment));
            if (String.IsNullOrEmpty(path)) throw new DirectoryNotFoundException("Directory not found");
            return path;
        }

        static ApplicationConfiguration()
        {
            var cfg = ConfigurationManager.OpenExeConfiguration(GetBinDirectoryPath() + "\\OutlookConfig.exe");
            // The "as" cast yields null when the section holds another type, so GetConfiguration
            // can return null.
            _instance = cfg.GetSection("applicationConfiguration") as ApplicationConfiguration;
        }

        #endregion

        [ConfigurationProperty("projectId", IsRequired = true)]
        public Guid ProjectId
        {
            get { return UserDataHelper.ParseGuid(this["projectId"].ToString()); }
            set { this["projectId"] = value; }
        }

        [ConfigurationProperty("webApiServiceUrl")]
        public string WebApiServiceUrl
        {
            get { return this["webApiServiceUrl"].ToString(); }
            set { this["webApiServiceUrl"] = value; }
        }

        [ConfigurationProperty("token")]
        public string Token
        {
            get { return this["token"].ToString(); }
            set { this["token"] = value; }
        }

        [ConfigurationProperty("profileName")]
        public string ProfileName
        {
            get { return this["profileName"].ToString(); }
            set { this["profileName"] = value; }
        }

        [ConfigurationProperty("pollingIntervalInMinutes")]
        public int PollingIntervalInMinutes
        {
            get
            {
                // Unparseable text and values outside 1 to 3000 both fall back to 60: "abc" gives
                // 60, "0" gives 60, "3001" gives 60, "45" gives 45.
                int ret;
                if (!int.TryParse(this["pollingIntervalInMinutes"].ToString(), out ret))
                {
                    ret = 60;
                }
                if (ret <= 0 || ret > 3000)
                {
                    ret = 60;
                }
                return ret;
            }
            set { this["pollingIntervalInMinutes"] = value; }
        }

        public static ApplicationConfiguration GetConfiguration()
        {
            return _instance;
        }
    }
}
