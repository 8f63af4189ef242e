/*
 * Carries the outcome of building a configuration: the configuration object, file contents keyed
 * by name, and error details; Success holds only while Errors is empty.
 */
namespace PoweredBy.Web.ZenroVoApi
{
    using System.Collections.Generic;
    using mireza.Migration.Core;
    using global::PoweredBy.Web.RFC7807;

    public class BuildConfigurationResult
    {
        public Configuration Configuration { get; set; }

        public IDictionary<string, IList<byte>> ConfigurationFiles { get; set; }

        public bool Success => Errors.Count == 0;

        public IList<ErrorDetail> Errors { get; set; } = new List<ErrorDetail>();
    }
}
