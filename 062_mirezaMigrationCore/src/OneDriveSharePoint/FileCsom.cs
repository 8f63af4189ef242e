/*
 * Holds a file's ids, size and three URL forms; Length is a long, so sizes beyond the int range
 * fit.
 */
namespace mireza.Migration.Core.OneDriveSharePoint
{
    public class FileCsom
    {
        public int Id { get; set; }

        public string LinkingUrl { get; set; }

        public System.Guid UniqueId { get; set; }

        public long Length { get; set; }

        public string Url { get; set; }

        public string DecodedUrl { get; set; }

        public string ServerRelativeUrl { get; set; }
    }
}
