using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace mireza.Common
{
    /// <summary>
    /// Base of a program's argument set: each public property marked [Option], static ones too, is
    /// one option named after the property. Arguments take the forms --name=value, --name value,
    /// -name value, /name:value and /name value; names are not case sensitive, and a bool option
    /// given without a value is true.
    /// </summary>
    public abstract class CommandLineParser
    {
        /// <summary>
        /// True for a windowed program: the usage text is shown in a message box, not on the
        /// console.
        /// </summary>
        public bool WindowsApplication { get; set; }

        /// <summary>
        /// Fills the options from the arguments (a switch given as /Name or /Name:"" is true). An
        /// unknown option or a value that does not fit its option is skipped, and at the end the
        /// usage text is shown and false given; a help request (-?, /?, --help) does so at once.
        /// Options not named keep their values. Static [Option] properties of the extra types are
        /// options as well.
        /// </summary>
        public bool ParseArgs(string[] args, params Type[] additionalOptionTypes)
        {
            var options = GetOptions(additionalOptionTypes);
            if (args == null)
            {
                return true;
            }

            var problems = new List<string>();

            for (var i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                if (string.IsNullOrWhiteSpace(arg))
                {
                    continue;
                }

                var trimmed = arg.TrimStart('-', '/');
                if (trimmed.Length == arg.Length)
                {
                    problems.Add($"Unexpected argument '{arg}'.");
                    continue;
                }

                if (trimmed == "?" || string.Equals(trimmed, "help", StringComparison.OrdinalIgnoreCase))
                {
                    return Fail(null, options);
                }

                string name = trimmed;
                string value = null;
                var separator = trimmed.IndexOfAny(new[] { '=', ':' });
                if (separator > 0)
                {
                    name = trimmed.Substring(0, separator);
                    value = trimmed.Substring(separator + 1);
                }

                var option = options.FirstOrDefault(o => string.Equals(o.Property.Name, name, StringComparison.OrdinalIgnoreCase));
                if (option == null)
                {
                    problems.Add($"Unknown option '{name}'.");
                    continue;
                }

                var type = Nullable.GetUnderlyingType(option.Property.PropertyType) ?? option.Property.PropertyType;
                if (value == null)
                {
                    var nextIsValue = i + 1 < args.Length && !IsOptionName(args[i + 1]);
                    if (type == typeof(bool) && (!nextIsValue || !bool.TryParse(args[i + 1], out _)))
                    {
                        value = bool.TrueString;
                    }
                    else if (nextIsValue)
                    {
                        value = args[++i];
                    }
                    else
                    {
                        return Fail($"Option '{name}' needs a value.", options);
                    }
                }

                value = value.Trim('"');
                if (value.Length == 0 && type == typeof(bool))
                {
                    value = bool.TrueString;
                }

                object converted;
                try
                {
                    converted = type.IsEnum
                        ? Enum.Parse(type, value, true)
                        : TypeDescriptor.GetConverter(type).ConvertFromString(null, CultureInfo.InvariantCulture, value);
                }
                catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is NotSupportedException || ex is OverflowException)
                {
                    problems.Add($"'{value}' is not a valid value for option '{name}'.");
                    continue;
                }

                option.Property.SetValue(option.Property.GetGetMethod()?.IsStatic == true || option.Property.GetSetMethod()?.IsStatic == true ? null : this, converted);
            }

            return problems.Count == 0 || Fail(string.Join(Environment.NewLine, problems), options);
        }

        /// <summary>
        /// One line per option: its name, its type and the text of its [Option].
        /// </summary>
        public string GetUsage(params Type[] additionalOptionTypes)
        {
            var text = new StringBuilder();
            text.AppendLine("Options:");
            foreach (var option in GetOptions(additionalOptionTypes))
            {
                var type = Nullable.GetUnderlyingType(option.Property.PropertyType) ?? option.Property.PropertyType;
                var valueText = type == typeof(bool) ? string.Empty : $"=<{type.Name}>";
                text.AppendLine($"  --{option.Property.Name}{valueText}\t{option.Attribute.Usage}");
            }

            return text.ToString();
        }

        private static bool IsOptionName(string arg)
        {
            // An option name never holds a second '/', so a Unix path ("/tmp/x") is a value.
            return !string.IsNullOrEmpty(arg) && arg.Length > 1 && (arg[0] == '-' || (arg[0] == '/' && arg.IndexOf('/', 1) < 0));
        }

        private bool Fail(string message, List<Option> options)
        {
            var text = new StringBuilder();
            if (message != null)
            {
                text.AppendLine(message);
            }

            text.AppendLine("Options:");
            foreach (var option in options)
            {
                text.AppendLine($"  --{option.Property.Name}\t{option.Attribute.Usage}");
            }

            if (WindowsApplication)
            {
                MessageBox.Show(text.ToString(), AppDomain.CurrentDomain.FriendlyName, MessageBoxButtons.OK,
                    message == null ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
            }
            else
            {
                Console.Error.WriteLine(text.ToString());
            }

            return false;
        }

        private List<Option> GetOptions(Type[] additionalOptionTypes)
        {
            var flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;
            var properties = GetType().GetProperties(flags).AsEnumerable();
            if (additionalOptionTypes != null)
            {
                properties = properties.Concat(additionalOptionTypes.Where(t => t != null)
                    .SelectMany(t => t.GetProperties(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)));
            }

            return properties
                .Where(p => p.CanWrite)
                .Select(p => new Option(p, p.GetCustomAttribute<OptionAttribute>(true)))
                .Where(o => o.Attribute != null)
                .ToList();
        }

        private sealed class Option
        {
            public Option(PropertyInfo property, OptionAttribute attribute)
            {
                Property = property;
                Attribute = attribute;
            }

            public PropertyInfo Property { get; }

            public OptionAttribute Attribute { get; }
        }
    }
}
