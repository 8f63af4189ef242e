using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;

namespace PoweredBy.Common
{
    /// <summary>
    /// Helpers of the portal and its models: property paths of lambda expressions, enum
    /// descriptions, server addresses and list texts.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// The property an expression such as m =&gt; m.Settings.Port ends at (Port); a conversion
        /// around it (m =&gt; (object)m.Port) is looked through. Anything else throws
        /// ArgumentException.
        /// </summary>
        public static PropertyInfo GetExpressionsPropertyInfo<TModel, TValue>(Expression<Func<TModel, TValue>> expression)
        {
            var member = GetMemberExpression(expression?.Body);
            if (member?.Member is PropertyInfo property)
            {
                return property;
            }

            throw new ArgumentException($"The expression '{expression}' does not select a property.", nameof(expression));
        }

        /// <summary>
        /// The dotted path of the properties an expression walks: m =&gt; m.Settings.Port gives
        /// "Settings.Port".
        /// </summary>
        public static string GetExpressionsPropertyPath<TModel, TValue>(Expression<Func<TModel, TValue>> expression)
        {
            var names = new List<string>();
            var member = GetMemberExpression(expression?.Body);
            while (member != null)
            {
                names.Insert(0, member.Member.Name);
                member = GetMemberExpression(member.Expression);
            }

            if (names.Count == 0)
            {
                throw new ArgumentException($"The expression '{expression}' does not select a property.", nameof(expression));
            }

            return string.Join(".", names);
        }

        /// <summary>
        /// As GetExpressionsPropertyPath; controlId is the path made usable as an element id
        /// ("Settings_Port").
        /// </summary>
        public static string GetExpressionsPropertyPath<TModel, TValue>(Expression<Func<TModel, TValue>> expression, out string controlId)
        {
            var path = GetExpressionsPropertyPath(expression);
            controlId = path.Replace('.', '_');
            return path;
        }

        /// <summary>
        /// The first T on a property (inherited ones included), or null when the property is null
        /// or has none.
        /// </summary>
        public static T GetAttribute<T>(PropertyInfo property) where T : Attribute
        {
            return property?.GetCustomAttributes(typeof(T), true).OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// The [Description] text of an enum value (its name when it has none); other values give
        /// their text, null gives an empty string.
        /// </summary>
        public static string DescriptionAttr<T>(T source)
        {
            if (source == null)
            {
                return string.Empty;
            }

            var name = source.ToString();
            var field = source.GetType().GetField(name);
            var attribute = field?.GetCustomAttributes(typeof(DescriptionAttribute), false).OfType<DescriptionAttribute>().FirstOrDefault();
            return attribute?.Description ?? name;
        }

        /// <summary>
        /// A server address as a URI: "mail.example.com" gives https://mail.example.com:defaultPort/,
        /// while a scheme or port written in the address is kept. Empty or unreadable addresses
        /// give null.
        /// </summary>
        public static Uri ToUri(string serverAddress, int defaultPort)
        {
            if (string.IsNullOrWhiteSpace(serverAddress))
            {
                return null;
            }

            var address = serverAddress.Trim();
            var hasScheme = address.Contains("://");
            if (!hasScheme)
            {
                address = (defaultPort == 80 ? Uri.UriSchemeHttp : Uri.UriSchemeHttps) + "://" + address;
            }

            if (!Uri.TryCreate(address, UriKind.Absolute, out var uri))
            {
                return null;
            }

            var explicitPort = Regex.IsMatch(serverAddress.Trim(), @"^(?:[a-z][a-z0-9+.-]*://)?(?:\[[^\]]+\]|[^/:]+):\d+", RegexOptions.IgnoreCase);
            if (!explicitPort && defaultPort > 0)
            {
                uri = new UriBuilder(uri) { Port = defaultPort }.Uri;
            }

            return uri;
        }

        /// <summary>
        /// The text is an IPv4 or IPv6 address.
        /// </summary>
        public static bool IsValueIpAddress(string value)
        {
            return !string.IsNullOrWhiteSpace(value) && IPAddress.TryParse(value.Trim(), out _);
        }

        /// <summary>
        /// The entries of a list written as text ("Inbox, Sent Items", one per line, or
        /// ["Inbox","Sent"]): separated by commas, semicolons or line breaks, with brackets, quotes
        /// and spaces around them removed and empty ones dropped.
        /// </summary>
        public static List<string> StringToListString(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return new List<string>();
            }

            return text.Trim().Trim('[', ']')
                .Split(new[] { ',', ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim().Trim('"', '\'').Trim())
                .Where(s => s.Length > 0)
                .ToList();
        }

        private static MemberExpression GetMemberExpression(Expression expression)
        {
            while (expression is UnaryExpression unary && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
            {
                expression = unary.Operand;
            }

            return expression as MemberExpression;
        }
    }
}
