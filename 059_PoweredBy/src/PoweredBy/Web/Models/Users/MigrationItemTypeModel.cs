/*
 * Pairs a user type with a display name from the localization provider. When no text is found, the
 * enum member's own name is used instead.
 */
namespace PoweredBy.Web.Models.Users
{
    using System;
    using mireza.Migration.Core;
    using PoweredBy.Localization;

    public class MigrationItemTypeModel
    {
        public MigrationItemTypeModel(ILocalizationProvider localizationProvider, UserType userType)
        {
            this.Name = this.LocalizeUserType(userType, localizationProvider);
            this.Type = userType;
        }

        public UserType Type { get; set; }

        public string Name { get; set; }

        private string LocalizeUserType(UserType e, ILocalizationProvider localizationProvider)
        {
            // The key is the prefix plus the enum value's name. A null or empty lookup result
            // falls back to Enum.GetName.
            var value = localizationProvider.Get($"UserTypeDescription.{e}");
            if (string.IsNullOrEmpty(value))
            {
                return Enum.GetName(typeof(UserType), e);
            }

            return value;
        }
    }
}
