using mireza.Migration.Core;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace mireza.Migration.Oracle.Communications
{
    /// <summary>
    /// Builds a copy of the main configuration for the mail-access side, moving selected settings
    /// onto their "Imap"-prefixed counterparts.
    /// </summary>
    public class ImapConfigurationMapper
    {
        /// <summary>
        /// Each name here must have a matching "Imap" + name property on Configuration, or the
        /// mapping throws.
        /// </summary>
        // Names, not nameof: Configuration has none of these properties (nor their "Imap" forms) yet,
        // so the mapping fails with "Configuration property is missing" until they are added.
        private readonly static string[] _properties = new[]{
             "SslException",
             "AllowSelfSignedServerCertificate",
             "TlsProtocolsExpression",
             "ImapErrorLimit",
             "ImapDelayCount",
             "ImapRetryLoopCount",
             "ImapRetryWaitSeconds",
             "RetryLoopCount",
             "RetryWaitSeconds",
             "ExchangeEwsTimeOutSeconds",
             "ExchangeEwsTimeOutSecondsClient",
             "GmailRetryWaitSeconds",
             "GmailRetryLoopCount",
             "GmailSkipSmallerThan",
             "EwsMaxConcurrency",
        };
        public static Configuration ImapConfiguration(Configuration configuration)
        {
            // Saves and reloads through XML so the copy holds every setting without sharing the
            // original instance.
            Configuration imap = new();

            using MemoryStream stream = new();
            configuration.Save(stream);
            stream.Position = 0;
            imap.LoadXml(stream, true, true);

            foreach (string prop in _properties)
            {
                PropertyInfo source = GetPropertyInfo(prop);
                PropertyInfo target = GetPropertyInfo("Imap" + prop);

                // Order matters: the value is read from the original configuration before the
                // copy's own property is reset below.
                target.SetValue(imap, source.GetValue(configuration));
                // The unprefixed property on the copy falls back to the type default, zero or
                // false for value types and null otherwise.
                source.SetValue(imap, GetDefaultValue(source.PropertyType));
            }

            return imap;
        }

        /// <summary>
        /// Gets the property info based on the property name provided from the Configuration object
        /// </summary>
        /// <param name="name"></param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <returns></returns>
        private static PropertyInfo GetPropertyInfo(string name)
        {
            PropertyInfo propInfo = typeof(Configuration).GetProperty(name);
            if (propInfo is null)
            {
                // A missing property surfaces as ArgumentNullException naming the absent property,
                // not as a null return.
                throw new ArgumentNullException(nameof(name), "Configuration property is missing: " + name);
            }

            return propInfo;
        }

        /// <summary>
        /// Returns a default instance if the <paramref name="type"/> parameter is a ValueType
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private static object GetDefaultValue(Type type)
        {
            // Reference types have no instance default, so null is returned for them.
            if (type.GetTypeInfo().IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }
    }
}
