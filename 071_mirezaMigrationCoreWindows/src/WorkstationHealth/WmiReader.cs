/*
 * Fills model objects from WMI by reflection. Read<T> takes the WMI class name from the type's
 * WmiClassAttribute, queries only the properties marked SystemInfoProperty, and copies each
 * returned name/value pair into the property of the same name, converting the type as needed.
 * ReadRaw flattens every returned WMI object into one list of name/value strings, so when a class
 * yields several instances the later values overwrite earlier ones, except for properties marked
 * SumOfSystemInfoProperties, which accumulate across instances. Failures after the attribute check
 * are logged and yield the type's default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using mireza.Migration.Core.Windows.WorkstationHealth.Attributes;
using mireza.Migration.Core.Windows.WorkstationHealth.Interface;
using mireza.Migration.Core.Windows.WorkstationHealth.Models;
using NLog;

namespace mireza.Migration.Core.Windows.WorkstationHealth
{
    public class WmiReader : IWmiReader
    {
        private readonly Logger _log = LogManager.GetLogger("WmiReader");

        public WmiReader()
        {
        }

        /// <summary>
        /// Joins the names into a select list, or uses * when the list is null or empty; for
        /// example [Name, Version] with class X gives "select Name,Version from X".
        /// </summary>
        private string BuildQuery(string wmiClassName, List<string> selectProperties)
        {
            var props = selectProperties?.Count > 0 ? String.Join(",", selectProperties.ToArray()) : "*";
            return $"select {props} from {wmiClassName}";
        }

        /// <summary>
        /// Returns one entry per property of each returned object, in result order, without marking
        /// where one object ends and the next begins.
        /// </summary>
        public List<WmiDeviceInfoResult> ReadRaw(string query)
        {
            var result = new List<WmiDeviceInfoResult>();
            using (var searcher = new ManagementObjectSearcher(query))
            {
                foreach (var item in searcher.Get())
                {
                    foreach (var prop in item.Properties)
                    {
                        // Null WMI values become empty strings, which are later skipped for
                        // numeric and summed properties.
                        result.Add(new WmiDeviceInfoResult { Name = prop.Name, Value = prop.Value != null ? prop.Value.ToString() : string.Empty });
                    }
                }
            }
            return result;
        }

        public T Read<T>() where T : new()
        {
            var attr = (WmiClassAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(WmiClassAttribute));
            // This check is outside the try, so a type without the attribute throws to the caller
            // instead of returning default.
            if (attr == null)
            {
                throw new ArgumentException("WMI attribute is not found");
            }

            try
            {
                var result = new T();
                var properties = result.GetType().GetProperties();
                var selectedProperties = new List<string>();
                // Running totals keyed by property name, each starting at zero, kept for the whole
                // result set.
                var sumOfProperties = new Dictionary<string, ulong>();
                foreach (var prop in properties)
                {
                    if (Attribute.IsDefined(prop, typeof(SystemInfoPropertyAttribute)))
                        selectedProperties.Add(prop.Name);
                    if (Attribute.IsDefined(prop, typeof(SumOfSystemInfoPropertiesAttribute)))
                        sumOfProperties.Add(prop.Name, 0);
                }

                // Limit to the requested properties
                var q = BuildQuery(attr.WmiClassName, selectedProperties);
                foreach (var item in ReadRaw(q))
                {
                    _log.Debug("WMI '{0}' : {1} = {2}", attr.WmiClassName, item.Name, item.Value);
                    // Names are matched ignoring case, so WMI casing need not match the C#
                    // property casing.
                    var propertyInfo = properties.FirstOrDefault(x => string.Equals(x.Name, item.Name, StringComparison.InvariantCultureIgnoreCase));
                    if (propertyInfo == null) continue;
                    // Blank values cannot be converted to numbers, so they are skipped for summed
                    // and non-string properties; string properties still receive the empty value.
                    if (string.IsNullOrWhiteSpace(item.Value) && (sumOfProperties.Keys.Contains(item.Name) || propertyInfo.PropertyType != typeof(string))) continue;

                    if (sumOfProperties.Keys.Contains(item.Name))
                    {
                        // With two instances reporting 8589934592 and 4294967296, the total
                        // becomes 8589934592 and then 12884901888, and the property is rewritten
                        // with the running total each time.
                        sumOfProperties[item.Name] += (ulong)Convert.ChangeType(item.Value.Trim(), typeof(ulong));
                        propertyInfo.SetValue(result, Convert.ChangeType(sumOfProperties[item.Name], propertyInfo.PropertyType));
                    }
                    else if (propertyInfo.PropertyType == typeof(string))
                    {
                        propertyInfo.SetValue(result, item.Value.Trim());
                    }
                    else
                    {
                        // A value ChangeType cannot convert throws and lands in the catch, so the
                        // whole result is discarded rather than partly filled.
                        propertyInfo.SetValue(result, Convert.ChangeType(item.Value, propertyInfo.PropertyType));
                    }
                }
                return result;
            }
            catch (Exception e)
            {
                _log.Error(e, "Error when reading WMI, type: {0}", typeof(T));
                // For reference types this is null, so callers see either a filled object or
                // nothing.
                return default;
            }
        }
    }
}
