// Stand-in support, linked into each stub project: where a stand-in keeps the data of a host or
// store that can't be had on this machine, and how it reads and writes it as JSON.
using System;
using System.Configuration;
using System.IO;
using Newtonsoft.Json;

namespace StandIns
{
    internal static class StandInStore
    {
        /// <summary>The folder named by the appSettings key "StandInDataFolder" (or the environment
        /// variable STANDIN_DATA_FOLDER), else StandIns under the local application data folder.</summary>
        public static string Folder
        {
            get
            {
                var folder = ConfigurationManager.AppSettings["StandInDataFolder"];
                if (string.IsNullOrEmpty(folder))
                    folder = Environment.GetEnvironmentVariable("STANDIN_DATA_FOLDER");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "StandIns");
                return folder;
            }
        }

        public static T Load<T>(string name) where T : new()
        {
            var path = Path.Combine(Folder, name);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) ?? new T() : new T();
        }

        public static void Save<T>(string name, T data)
        {
            var path = Path.Combine(Folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(data, Formatting.Indented));
        }
    }
}
