/*
 * Attribute for properties that holds one settable string, PropertyName, supplied at construction
 * and only stored here.
 */
namespace PoweredBy.Domain.Attributes
{
    using System;

    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigurationMapAttribute : Attribute
    {
        public ConfigurationMapAttribute(string propertyName)
        {
            this.PropertyName = propertyName;
        }

        public string PropertyName { get; set; }
    }
}
