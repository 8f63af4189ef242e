/*
 * NServiceBus event that reports one drive readiness test's status for a configuration, with value
 * equality over all five properties.
 */
using mireza.Common;
using Newtonsoft.Json;
using System;

namespace PoweredBy.MigrationInterface.NServiceBus.DriveReadiness
{
    public class DriveReadinessTestStatusChanged : global::NServiceBus.IEvent, IEquatable<DriveReadinessTestStatusChanged>
    {
        [JsonProperty("configurationId")]
        public Guid ConfigurationId { get; set; }

        [JsonProperty("testKey")]
        public string TestKey { get; set; }

        [JsonProperty("testName")]
        public string TestName { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("status")]
        public TestStatus Status { get; set; }

        /// <summary>
        /// Compares by value. A null argument gives false and the same instance gives true.
        /// Otherwise the configuration id, key, name, message and status must all match. Strings
        /// are compared ordinally, and two nulls count as equal.
        /// </summary>
        public bool Equals(DriveReadinessTestStatusChanged other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return ConfigurationId.Equals(other.ConfigurationId)
                && string.Equals(TestKey, other.TestKey)
                && string.Equals(TestName, other.TestName)
                && string.Equals(Message, other.Message)
                && Status == other.Status;
        }
    }
}
