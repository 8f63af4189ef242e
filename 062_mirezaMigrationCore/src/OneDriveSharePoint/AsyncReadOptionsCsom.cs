/*
 * Option flags and a starting change token for an asynchronous read; every flag starts false and
 * the token starts null.
 */
namespace mireza.Migration.Core.OneDriveSharePoint
{
    public class AsyncReadOptionsCsom
    {
        public bool IncludeDirectDescendantsOnly { get; set; }

        public bool IncludeExtendedMetadata { get; set; }

        public bool IncludeSecurity { get; set; }

        public bool IncludeVersions { get; set; }

        public string StartChangeToken { get; set; }
    }
}
