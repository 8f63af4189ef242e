/*
 * Describes a destination connection by storing its platform in the inherited integer PlatformID
 * and exposing it as a MigrationPlatformImport. The platform's description text and icon URL are
 * derived from that same stored value.
 */
namespace PoweredBy.Web.Models.Connections
{
    using mireza.Common;
    using mireza.Migration.Core;
    using mireza.Migration.Core.Attributes;
    using PoweredBy.Domain.Utils;

    public class ConnectionsDestinationModel : ConnectionsBaseModel
    {
        public ConnectionsDestinationModel()
        {
        }

        public MigrationPlatformImport Platform
        {
            get
            {
                // The cast is unchecked, so an integer with no matching MigrationPlatformImport
                // member still converts to an undefined enum value.
                return (MigrationPlatformImport)this.PlatformID;
            }
            set
            {
                this.PlatformID = (int)value;
            }
        }

        public string PlatformName
        {
            get
            {
                // The raw integer PlatformID is passed here instead of the Platform enum.
                return EnumNameConverter.GetDescription(typeof(MigrationPlatformImport), this.PlatformID);
            }
        }

        /// <summary>
        /// Gets the image url.
        /// </summary>
        public string PlatformImageUrl
        {
            get
            {
                PlatformIconAttribute iconAttr = AttributesHelper.ReadEnumAttribute<PlatformIconAttribute>(this.Platform);
                // When the helper returns no PlatformIconAttribute for the platform value, the
                // null-conditional access makes the URL null.
                return iconAttr?.IconUrl;
            }
        }
    }
}
