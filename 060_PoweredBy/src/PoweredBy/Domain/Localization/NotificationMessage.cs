using System.Linq;
using Newtonsoft.Json;

namespace PoweredBy.Domain.Localization
{
    /// <summary>
    /// Localizable text of a notification title or text: a resource key and the values that fill its
    /// placeholders. It is stored as JSON (ToString) and read back with Deserialize, so the text is
    /// localized when it is shown, in the reader's language.
    /// </summary>
    public class NotificationMessage
    {
        [JsonConstructor]
        protected NotificationMessage(string key, object[] parameters)
        {
            Key = key;
            Parameters = parameters ?? new object[0];
        }

        public string Key { get; }

        public object[] Parameters { get; }

        public static NotificationMessage Create(string key, params object[] parameters)
        {
            return new NotificationMessage(key, parameters);
        }

        /// <summary>
        /// Reads a stored message. Text that is not a serialized message (for example an entry
        /// written before messages were stored as JSON) comes back as a message whose key is that
        /// text, so it is still shown.
        /// </summary>
        public static NotificationMessage Deserialize(string serialized)
        {
            if (string.IsNullOrWhiteSpace(serialized))
            {
                return null;
            }

            var text = serialized.TrimStart();
            if (text.StartsWith("{"))
            {
                try
                {
                    var message = JsonConvert.DeserializeObject<NotificationMessage>(serialized);
                    if (message?.Key != null)
                    {
                        return message;
                    }
                }
                catch (JsonException)
                {
                }
            }

            return new NotificationMessage(serialized, null);
        }

        /// <summary>
        /// The placeholders filled with the parameters, for a given localized template.
        /// </summary>
        public string Format(string template)
        {
            if (template == null)
            {
                return Key;
            }

            return Parameters.Any() ? string.Format(template, Parameters) : template;
        }

        /// <summary>
        /// The message in the user's language: the text the localizer has for Key, with the
        /// parameters put into it (the key itself when there is no localizer).
        /// </summary>
        public string Localize(PoweredBy.Localization.ILocalizationProvider localizer)
        {
            return Format(localizer?.Get(Key));
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
