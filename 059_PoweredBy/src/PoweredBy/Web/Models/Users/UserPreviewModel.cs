/*
 * UserModel whose export and import types serialize as enum names instead of numbers, through
 * overrides carrying StringEnumConverter.
 */
namespace PoweredBy.Web.Models.Users
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    using mireza.Migration.Core;

    public class UserPreviewModel : UserModel
    {
        public UserPreviewModel()
        {
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public override UserType ExportType { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public override UserType ImportType { get; set; }
    }
}
