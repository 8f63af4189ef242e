/*
 * Looks up localized strings by key in the program assembly's "CloudConfig.Resource" resources,
 * returning an empty string instead of null when a key has no text.
 */
using System.Reflection;
using System.Resources;

namespace CloudConfig
{
    public static class ResourceProvider
    {
        private static readonly ResourceManager Rm;

        static ResourceProvider()
        {
            Rm = new ResourceManager("CloudConfig.Resource", typeof(Program).Assembly);
        }

        public static string Get(string key)
        {
            string result = string.Empty;
            var resourceString = Rm.GetString(key);
            if (!string.IsNullOrEmpty(resourceString))
                result = resourceString;
            return result;
        }
    }
}
