using System.Text;
using NLog;
using NLog.Config;
using NLog.MessageTemplates;

namespace mireza.Migration.Core
{
    /// <summary>
    /// How structured log values are written (RFC 5424 structured data carries them as JSON):
    /// objects through Newtonsoft.Json, exceptions as their type and message, with the stack trace
    /// only when asked for.
    /// </summary>
    public static class RFC5424StructuredLayout
    {
        public sealed class JsonSerializer : IJsonConverter
        {
            private static readonly Newtonsoft.Json.JsonSerializerSettings Settings = new Newtonsoft.Json.JsonSerializerSettings
            {
                ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore,
                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
            };

            public bool SerializeObject(object value, StringBuilder builder)
            {
                try
                {
                    builder.Append(Newtonsoft.Json.JsonConvert.SerializeObject(value, Settings));
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public sealed class ExceptionAttributesValueFormatter : IValueFormatter
        {
            private readonly IValueFormatter inner;

            public ExceptionAttributesValueFormatter(IValueFormatter inner)
            {
                this.inner = inner ?? throw new ArgumentNullException(nameof(inner));
            }

            public bool IncludeStackTrace { get; set; } = true;

            public bool FormatValue(object value, string format, CaptureType captureType, IFormatProvider formatProvider, StringBuilder builder)
            {
                if (value is Exception exception)
                {
                    builder.Append(exception.GetType().FullName).Append(": ").Append(exception.Message);
                    if (IncludeStackTrace && exception.StackTrace != null)
                    {
                        builder.Append(Environment.NewLine).Append(exception.StackTrace);
                    }

                    return true;
                }

                return inner.FormatValue(value, format, captureType, formatProvider, builder);
            }
        }
    }
}
