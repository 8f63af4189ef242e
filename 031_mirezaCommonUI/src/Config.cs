/*
 * Holds the settings for one migration run: export and import platform, client credentials, admin
 * address, redirect and authorization values, and an authorization URL whose text depends on the
 * export platform.
 */
using mireza.Migration.Core;
using System.Xml.Serialization;
namespace mireza.Common.UI
{
    public class Config
    {
        public Config()
        {
        }

        public MigrationPlatformExport PlatFormExport
        {
            get; set;
        }

        public MigrationPlatformImport PlatFormImport
        {
            get; set;
        }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string AdminEmail { get; set; }

        public string RedirectUri { get; set; }

        public string AuthorizeCode { get; set; }

        public string _authCodeUri { get; private set; }
        private void SetAuthCodeUri(string value)
        {
            _authCodeUri = value;
        }

        public string CodeVerifier { get; set; }

        /// <summary>
        /// For the two export platforms in the check, the stored text is a format template: {0}
        /// gets RedirectUri, {1} ClientId, {2} AdminEmail, so "a?r={0}&amp;c={1}" with "x" and "y"
        /// gives "a?r=x&amp;c=y". Any other platform gets the stored text unchanged.
        /// </summary>
        public string AuthCodeUri { get {
                
                if( PlatFormExport == MigrationPlatformExport.Google || PlatFormExport == MigrationPlatformExport.GoogleAlt)
                { return string.Format(_authCodeUri, RedirectUri, ClientId, AdminEmail); }

                return _authCodeUri; 
            }

            set { SetAuthCodeUri(value); } }
    }

}
