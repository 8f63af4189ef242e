/*
 * Holds the Dropbox export settings as plain auto-properties, each tagged with a ConfigurationMap
 * key whose text differs from the property name and ends in Export.
 */
namespace PoweredBy.Domain.ConfigurationModels
{
    public class DropBoxExportSettings    
    {
        [PoweredBy.Domain.Attributes.ConfigurationMap("DropboxTeamMemberFileAccessTokenExport")]
        public string FileAccessToken { get; set; }

        [PoweredBy.Domain.Attributes.ConfigurationMap("DropboxTestUserNameExport")]
        public string TestUserName { get; set; }

        /// <summary>
        /// Both int settings default to 0 when never assigned.
        /// </summary>
        [PoweredBy.Domain.Attributes.ConfigurationMap("DropboxRetryCountExport")]
        public int RetryCount { get; set; }

        [PoweredBy.Domain.Attributes.ConfigurationMap("DropboxTimeoutExport")]        
        public int Timeout { get; set; }
     
        [PoweredBy.Domain.Attributes.ConfigurationMap("DropboxTeamFolderOwnerExport")]
        public string TeamFolderOwner { get; set; }
    }

}
