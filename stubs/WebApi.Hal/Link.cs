// Stand-in for WebApi.Hal: a HAL link (relation + href, possibly an RFC 6570 level-1 URI template
// such as "api/v1/migrations/{id}") and the CURIE link.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;

namespace WebApi.Hal
{
    public class Link
    {
        private static readonly Regex Variable = new Regex(@"\{([^{}]+)\}", RegexOptions.Compiled);

        public Link()
        {
        }

        public Link(string rel, string href, string title = null)
        {
            Rel = rel;
            Href = href;
            Title = title;
        }

        public string Rel { get; set; }

        public string Href { get; set; }

        public string Title { get; set; }

        public string Name { get; set; }

        /// <summary>True while Href still holds a {variable}.</summary>
        public bool IsTemplated => Href != null && Variable.IsMatch(Href);

        /// <summary>A new link of this relation whose template variables are filled from the objects' properties.</summary>
        public Link CreateLink(params object[] parameters) => CreateLink(Rel, parameters);

        /// <summary>
        /// A new link with relation newRel; each {name} takes the value of the first parameter object
        /// that has a property of that name (case ignored); a variable that none has is left out.
        /// </summary>
        public Link CreateLink(string newRel, params object[] parameters)
        {
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var parameter in parameters ?? new object[0])
            {
                if (parameter == null) continue;
                foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(parameter))
                {
                    if (!values.ContainsKey(property.Name)) values[property.Name] = property.GetValue(parameter);
                }
            }

            var href = Href == null ? null : Variable.Replace(Href, m =>
            {
                var names = m.Groups[1].Value;
                if (names.StartsWith("?", StringComparison.Ordinal))
                {
                    var pairs = names.Substring(1).Split(',')
                        .Where(n => values.TryGetValue(n, out var v) && v != null)
                        .Select(n => Uri.EscapeDataString(n) + "=" + Uri.EscapeDataString(Convert.ToString(values[n], System.Globalization.CultureInfo.InvariantCulture)));
                    var query = string.Join("&", pairs);
                    return query.Length == 0 ? string.Empty : "?" + query;
                }
                return values.TryGetValue(names, out var value) && value != null
                    ? Uri.EscapeDataString(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture))
                    : string.Empty;
            });

            return new Link(newRel, href, Title) { Name = Name };
        }

        public override string ToString() => Href;
    }

    /// <summary>A CURIE ("curies" relation) that names a documentation template for relations.</summary>
    public class CuriesLink
    {
        public CuriesLink(string name, string href)
        {
            Name = name;
            Href = href;
        }

        public string Name { get; }

        public string Href { get; }

        public Link ToLink() => new Link("curies", Href) { Name = Name };
    }
}
