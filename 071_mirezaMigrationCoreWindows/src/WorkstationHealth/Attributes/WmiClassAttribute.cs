using System;

namespace mireza.Migration.Core.Windows.WorkstationHealth.Attributes
{
    /// <summary>
    /// Names the WMI class that a workstation health model is read from.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class WmiClassAttribute : Attribute
    {
        public WmiClassAttribute(string wmiClassName)
        {
            WmiClassName = wmiClassName;
        }

        public string WmiClassName { get; }
    }

    /// <summary>
    /// Marks a model property that is read from the WMI property of the same name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SystemInfoPropertyAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a model property whose values are added up over all instances of the WMI class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SumOfSystemInfoPropertiesAttribute : Attribute
    {
    }
}
