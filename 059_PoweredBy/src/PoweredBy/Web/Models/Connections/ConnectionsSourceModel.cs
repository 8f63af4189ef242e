/*
 * Describes a source connection by storing its platform in the inherited integer PlatformID and
 * exposing it as a MigrationPlatformExport. The platform's description text and icon URL are
 * derived from that same stored value.
 */
namespace PoweredBy.Web.Models.Connections
{
    using mireza.Common;
    using mireza.Migration.Core;
    using mireza.Migration.Core.Attributes;
    using PoweredBy.Domain.Utils;

    public class ConnectionsSourceModel : ConnectionsBaseModel
    {
        public ConnectionsSourceModel()
        {
        }

        public MigrationPlatformExport Platform
        {
            get
            {
                // The cast is unchecked, so an integer with no matching MigrationPlatformExport
                // member still converts to an undefined enum value.
                return (MigrationPlatformExport)this.PlatformID;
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
                return EnumNameConverter.GetDescription(typeof(MigrationPlatformExport), this.PlatformID);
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
