using System;

namespace PoweredBy.Common.User
{
    /// <summary>
    /// The project and configuration a signed-in user currently works in; empty ids mean none is
    /// chosen yet.
    /// </summary>
    public class ConfigurationInfo
    {
        public Guid ProjectId { get; set; }

        public Guid ConfigurationId { get; set; }

        public string ConfigurationName { get; set; }

        public string ApplicationName { get; set; }
    }
}
