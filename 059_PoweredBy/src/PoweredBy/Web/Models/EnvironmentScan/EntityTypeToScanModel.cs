/*
 * Extends the migration item type model with flags for mail and drive support. The localization
 * provider and user type are passed to the base constructor.
 */
using mireza.Migration.Core;
using PoweredBy.Localization;
using PoweredBy.Web.Models.Users;

namespace PoweredBy.Web.Models.EnvironmentScan {
    public class EntityTypeToScanModel : MigrationItemTypeModel {
        public EntityTypeToScanModel(ILocalizationProvider localizationProvider, UserType userType, bool isMailSupported, bool isDriveSupported) : base(localizationProvider, userType) {
            IsMailSupported = isMailSupported;
            IsDriveSupported = isDriveSupported;
        }

        /// <summary>
        /// Private setters mean these flags can be set only from inside this class, and here they
        /// are set only in the constructor.
        /// </summary>
        public bool IsMailSupported { get; private set; }

        public bool IsDriveSupported { get; private set; }
    }
}
