using System.Linq;
using Newtonsoft.Json;

namespace PoweredBy.Domain.Localization
{
    /// <summary>
    /// Localizable text of an audit entry: a resource key and the values that fill its
    /// placeholders. It is stored as JSON (ToString) and read back with Deserialize, so the text is
    /// localized when it is shown, in the reader's language.
    /// </summary>
    public class AuditMessage
    {
        /// <summary>
        /// Key of the audit entry written when a connection could not be saved or tested; its one
        /// parameter is the platform name.
        /// </summary>
        public const string auditConnectionErrorKey = "Audit.Connection_Error";

        // Audit texts of the user profile (password change) and the platform choice.
        public static readonly AuditMessage PROFILE_ERROR_USER_NOT_FOUND = Create("Audit.Profile_User_Not_Found");
        public static readonly AuditMessage PROFILE_INVALID_PASSWORD_ERROR = Create("Audit.Profile_Invalid_Password");
        public static readonly AuditMessage PROFILE_PASSWORD_CHANGE_ERROR = Create("Audit.Profile_Password_Change_Error");
        public static readonly AuditMessage PROFILE_PASSWORD_UPDATED = Create("Audit.Profile_Password_Updated");
        public static readonly AuditMessage SERVER_ERROR_MESSAGE = Create("Audit.Server_Error");
        public static readonly AuditMessage CHANGE_PLATFORM_OPERATION_NO_DEFAULT_TYPE_MESSAGE = Create("Audit.Change_Platform_No_Default_Type");

        [JsonConstructor]
        protected AuditMessage(string key, object[] parameters)
        {
            Key = key;
            Parameters = parameters ?? new object[0];
        }

        public string Key { get; }

        /// <summary>The localization key, as the portal names it.</summary>
        [JsonIgnore]
        public string Code => Key;

        public object[] Parameters { get; }

        /// <summary>A portal action audits under the key "Audit_" and the action's name.</summary>
        public static implicit operator AuditMessage(PoweredBy.Common.AuditAction action)
        {
            return Create("Audit_" + action);
        }

        public static AuditMessage Create(string key, params object[] parameters)
        {
            return new AuditMessage(key, parameters);
        }

        /// <summary>
        /// Reads a stored message. Text that is not a serialized message (for example an entry
        /// written before messages were stored as JSON) comes back as a message whose key is that
        /// text, so it is still shown.
        /// </summary>
        public static AuditMessage Deserialize(string serialized)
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
                    var message = JsonConvert.DeserializeObject<AuditMessage>(serialized);
                    if (message?.Key != null)
                    {
                        return message;
                    }
                }
                catch (JsonException)
                {
                }
            }

            return new AuditMessage(serialized, null);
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
        /// The audit text in the user's language: the localizer's text for Key with the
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
