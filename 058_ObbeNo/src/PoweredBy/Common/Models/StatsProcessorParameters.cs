using System.Globalization;
using mireza.Common;

namespace PoweredBy.Common.Models
{
    /// <summary>
    /// The statistics processor's start parameters, read from its command line.
    /// </summary>
    public class StatsProcessorParameters
    {
        public const int DefaultSleepIntervalInMilliseconds = 60000;

        public Guid CustomerId { get; set; }

        public string ApplicationName { get; set; }

        public string ImportDomainName { get; set; }

        public string LicenseKey { get; set; }

        public int SleepIntervalInMilliseconds { get; set; } = DefaultSleepIntervalInMilliseconds;

        public DebugLevel LogLevel { get; set; } = DebugLevel.Information;

        /// <summary>
        /// Takes "-name value", "--name value", "/name:value" or "name=value" pairs; names are not
        /// case sensitive: customerId, applicationName (or migrationId), importDomainName (or domain),
        /// licenseKey, sleepIntervalInMilliseconds (or sleepInterval) and logLevel (or traceLevel). A value that
        /// does not parse throws ArgumentException naming it; an unknown name is ignored.
        /// </summary>
        public void ParseArgs(string[] args)
        {
            if (args == null)
            {
                return;
            }

            for (var i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                if (string.IsNullOrWhiteSpace(arg))
                {
                    continue;
                }

                string name;
                string value;
                var trimmed = arg.TrimStart('-', '/');
                var separator = trimmed.IndexOfAny(new[] { '=', ':' });
                if (separator > 0)
                {
                    name = trimmed.Substring(0, separator);
                    value = trimmed.Substring(separator + 1);
                }
                else if (trimmed.Length != arg.Length && i + 1 < args.Length)
                {
                    name = trimmed;
                    value = args[++i];
                }
                else
                {
                    continue;
                }

                Set(name.Trim(), value.Trim().Trim('"'));
            }
        }

        private void Set(string name, string value)
        {
            switch (name.ToLowerInvariant())
            {
                case "customerid":
                    if (!Guid.TryParse(value, out var customerId))
                    {
                        throw new ArgumentException($"CustomerId '{value}' is not a GUID.", nameof(CustomerId));
                    }
                    CustomerId = customerId;
                    break;
                case "applicationname":
                case "migrationid":
                    ApplicationName = value;
                    break;
                case "importdomainname":
                case "domain":
                    ImportDomainName = value;
                    break;
                case "licensekey":
                    LicenseKey = value;
                    break;
                case "sleepintervalinmilliseconds":
                case "sleepinterval":
                    if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var sleep) || sleep <= 0)
                    {
                        throw new ArgumentException($"SleepIntervalInMilliseconds '{value}' is not a positive number.", nameof(SleepIntervalInMilliseconds));
                    }
                    SleepIntervalInMilliseconds = sleep;
                    break;
                case "loglevel":
                case "tracelevel":
                    if (!Enum.TryParse(value, true, out DebugLevel level))
                    {
                        throw new ArgumentException($"LogLevel '{value}' is not a debug level.", nameof(LogLevel));
                    }
                    LogLevel = level;
                    break;
            }
        }
    }
}
