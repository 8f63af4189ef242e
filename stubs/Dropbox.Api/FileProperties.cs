// Stand-in for the Dropbox.Api library: property groups and templates (custom metadata on files).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dropbox.Api.FileProperties
{
    /// <summary>A name and its value.</summary>
    public sealed class PropertyField
    {
        public PropertyField(string name, string value)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Value = value ?? string.Empty;
        }

        public string Name { get; }

        public string Value { get; }
    }

    /// <summary>The fields of one template set on a file.</summary>
    public sealed class PropertyGroup
    {
        public PropertyGroup(string templateId, IEnumerable<PropertyField> fields)
        {
            TemplateId = templateId ?? throw new ArgumentNullException(nameof(templateId));
            Fields = (fields ?? Enumerable.Empty<PropertyField>()).ToList();
        }

        public string TemplateId { get; }

        public IList<PropertyField> Fields { get; }
    }

    /// <summary>Type of a template's field; only strings exist.</summary>
    public class PropertyType
    {
        public PropertyType() { }

        public bool IsString => this is String;
        public bool IsOther => !(this is String);

        public sealed class String : PropertyType { public static readonly String Instance = new String(); }
    }

    /// <summary>One field of a template.</summary>
    public sealed class PropertyFieldTemplate
    {
        public PropertyFieldTemplate(string name, string description, PropertyType type)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Description = description ?? throw new ArgumentNullException(nameof(description));
            Type = type ?? throw new ArgumentNullException(nameof(type));
        }

        public string Name { get; }
        public string Description { get; }
        public PropertyType Type { get; }
    }

    /// <summary>A template to add: name, description and fields.</summary>
    public sealed class AddTemplateArg
    {
        public AddTemplateArg(string name, string description, IEnumerable<PropertyFieldTemplate> fields)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Description = description ?? throw new ArgumentNullException(nameof(description));
            Fields = (fields ?? throw new ArgumentNullException(nameof(fields))).ToList();
        }

        public string Name { get; }
        public string Description { get; }
        public IList<PropertyFieldTemplate> Fields { get; }
    }
}
