/*
 * Marks properties for migration-readiness checks with a validation type, a message and an
 * optional setting prefix. Every constructor chains into the three-argument one, which supplies a
 * fixed message when none is given.
 */
using System;

namespace mireza.Common.MigrationReadiness
{
    [AttributeUsage(AttributeTargets.Property)]
    public class MigrationReadinessAttribute : Attribute
    {
        private readonly string _Message;
        private readonly ValidateType _ValidateType;
        private readonly string _SettingPrefix;

        /// <summary>
        /// Chains to the message overload with an empty message, so the type becomes
        /// DefaultSettings and the default message for that type is used.
        /// </summary>
        public MigrationReadinessAttribute() : this(string.Empty)
        {
        }

        public MigrationReadinessAttribute(string message = "") : this(ValidateType.DefaultSettings, message)
        {            
        }

        public MigrationReadinessAttribute(string message, string settingPrefix) : this(ValidateType.DefaultSettings, message, settingPrefix)
        {
        }

        public MigrationReadinessAttribute(ValidateType validateType, string message = "", string settingPrefix = null)
        {
            _ValidateType = validateType;

            // A null or empty message is replaced only for DefaultSettings and Required. For
            // example, passing Required alone yields Settings_Value_Required, while any other type
            // keeps the null or empty value it was given.
            if (string.IsNullOrEmpty(message))
            {
                if (validateType == ValidateType.DefaultSettings)
                    message = "Setings_Non_Default";
                else if (validateType == ValidateType.Required)
                    message = "Settings_Value_Required";
            }

            _Message = message;

            // Null unless passed explicitly, because no constructor supplies a prefix of its own.
            _SettingPrefix = settingPrefix;
        }

        public string Message { get { return _Message; } }

        public ValidateType ValidateType { get { return _ValidateType; } }

        public string SettingPrefix { get { return _SettingPrefix; } }
    }
}
