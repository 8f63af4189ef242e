/*
 * Resolves localized strings from embedded resources addressed by two-part keys of the form
 * "ResourceName.Entry". Get splits the key, then finds or creates a ResourceManager for the
 * resource name under the configured namespace and assembly. If no string is found, it returns the
 * entry part of the key. GetFormat and the expression overload both build on Get, the latter by
 * reading a property's LocalizationAttribute keys. GetAllResourceEntries returns every entry of
 * one resource for the current culture.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Resources;
using System.Threading;
using PoweredBy.Common;
using PoweredBy.Localization.Attributes;
using NLog;

namespace PoweredBy.Localization
{
    public interface ILocalizationProvider
    {
        string Get(string key);
        string GetFormat(string key, params object[] args);
        FieldInfo Get<TModel, TValue>(Expression<Func<TModel, TValue>> expression);
        Dictionary<string, string> GetAllResourceEntries(string resourceName);
        string GetLocalizedEnumField(Enum enumValue);
    }

    public partial class ResourceLocalizationProvider : ILocalizationProvider
    {
        /// <summary>
        /// Caches one ResourceManager per resource name; it is concurrent so providers shared
        /// across threads can fill it safely.
        /// </summary>
        readonly ConcurrentDictionary<string, ResourceManager> _resourceMap;
        readonly string _nameSpace;
        readonly Assembly _assembly;

        public ResourceLocalizationProvider() :
            this(typeof(ResourceLocalizationProvider).Assembly,
                typeof(ResourceLocalizationProvider).Namespace)
        { }

        public ResourceLocalizationProvider(Assembly assembly, string nameSpace)
        {
            _assembly = assembly;
            _nameSpace = nameSpace;
            _resourceMap = new ConcurrentDictionary<string, ResourceManager>();
        }

        static readonly ILogger _log = 
            LogManager.GetLogger(nameof(ResourceLocalizationProvider));

        public string Get(string key)
        {
            string value = null;

            // "Errors.NotFound" gives ("Errors", "NotFound"); "Plain" or "A.B.C" gives two empty
            // strings, so the lookup targets resource "{namespace}." and any fallback returns an
            // empty string.
            var keyParts = GetKeyResourceNameKey(key);
            ResourceManager rm = GetResourceManager(keyParts.Item1);

            try
            {     
                // NOTE: Resources use default culture
                value = rm.GetString(keyParts.Item2);
            }
            catch (MissingManifestResourceException ex)
            {
                // A missing resource file becomes an ArgumentException naming the key, while a
                // missing entry in an existing file yields null and falls through to the fallback
                // below.
                ThrowResourceNameMissingException(key, ex);
            }

            return value ?? keyParts.Item2;
        }

        public FieldInfo Get<TModel, TValue>(Expression<Func<TModel, TValue>> expression)
        {
            PropertyInfo propertyInfo = Helpers.GetExpressionsPropertyInfo(expression);

            var fieldInfo = GetLocalizationAttribute(propertyInfo);

            // Both attribute keys go through Get, so each must also be a two-part key or it
            // resolves to an empty string.
            var name = Get(fieldInfo.NameKey);
            var description = Get(fieldInfo.DescriptionKey);

            return new FieldInfo(name, description, propertyInfo.Name);
        }

        public Dictionary<string, string> GetAllResourceEntries(string resourceName)
        {
            var resourceDictionary = new Dictionary<string, string>();

            ResourceManager rm = GetResourceManager(resourceName);
            if (rm != null)
            {
                // With createIfNotExists and tryParents both true, the set may come from a parent
                // or neutral culture when the current culture has none; values are stored via
                // ToString.
                var enumerator = rm.GetResourceSet(Thread.CurrentThread.CurrentCulture, true, true).GetEnumerator();
                while (enumerator.MoveNext())
                {
                    // Add string resource to dictionary
                    resourceDictionary.Add(enumerator.Key.ToString(), enumerator.Value.ToString());
                }
            } else {
               _log.Warn("Resource manager or resource dictionary not found for resource name.");
            }

            return resourceDictionary;
        }

        LocalizationAttribute GetLocalizationAttribute(PropertyInfo propertyInfo)
        {
            var attrs = propertyInfo.GetCustomAttributes(typeof(LocalizationAttribute), true);

            // Inherited attributes count too, so a property with none or several throws.
            if (attrs.Length != 1)
            {
                throw new ArgumentException(
                    $"Specified field {propertyInfo.Name} is required to have exactly one {nameof(LocalizationAttribute)}");
            }

            return (LocalizationAttribute)attrs[0];
        }

        Tuple<string, string> GetKeyResourceNameKey(string key)
        {
            var parts = key.Split('.');

            return (parts.Length != 2) ?
                new Tuple<string, string>(string.Empty, string.Empty) :
                new Tuple<string,string>(parts[0], parts[1]);
        }

        ResourceManager GetResourceManager(string resourceName)
        {
            // Some namespace/assembly related information must be passed to ResourceManager in order for it to
            // find the specified resource within the correct assembly.
            var value = string.Format("{0}.{1}", _nameSpace, resourceName);

            // With namespace "PoweredBy.Localization" and name "Errors", the base name is
            // "PoweredBy.Localization.Errors"; a new manager is built on each call, but only the
            // first one stored for a name is kept and returned.
            return _resourceMap.GetOrAdd(resourceName, new ResourceManager(value, _assembly));
        }

        static void ThrowResourceNameMissingException(string key, Exception ex)
        {
            throw new ArgumentException(
                $"No resource defined for specified key, {key}", ex);
        }

        public string GetFormat(string key, params object[] args)
        {
            // Args format the resolved string, or the fallback entry name when no value exists;
            // unbalanced braces in it raise FormatException.
            return string.Format(Get(key), args);
        }
    }
}
