/*
 * Property attribute that pairs a name string with a PlatformConnectionType; both values are fixed
 * at construction and exposed read-only.
 */
namespace PoweredBy.Domain.Attributes
{
    using System;
    using mireza.Migration.Core;

    /// <summary>
    /// AllowMultiple is true, so reflection over one property can return several instances, for
    /// example one per connection type, and readers must handle more than one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class ConnectionConfigMapAttribute : Attribute
    {
        private readonly string propertyName;
        private readonly PlatformConnectionType platformConnectionType;

        public ConnectionConfigMapAttribute(string propertyName, PlatformConnectionType platformConnectionType)
        {
            this.propertyName = propertyName;
            this.platformConnectionType = platformConnectionType;
        }

        public string PropertyName => this.propertyName;

        public PlatformConnectionType PlatformConnectionType => this.platformConnectionType;
    }
}
