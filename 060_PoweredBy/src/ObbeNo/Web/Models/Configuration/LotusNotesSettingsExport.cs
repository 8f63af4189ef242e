namespace PoweredBy.Web.Models.Configuration
{
    using PoweredBy.Domain.Attributes;

    /// <summary>
    /// The lotus notes settings export.
    /// </summary>
    public class LotusNotesSettingsExport
    {
        /// <summary>
        /// Address and Filename pattern to pull Notes server name and path to id file.
        /// </summary>
        [ConfigurationMap("NotesServerAddress")]
        public string ServerAddress { get; set; }


        /// <summary>
        /// The lotus notes id file name and or complete path. 
        /// </summary>
        [ConfigurationMap("NotesIdPath")]
        public string IdFile { get; set; }

        /// <summary>
        /// The lotus notes admin username.
        /// </summary>
        [ConfigurationMap("NotesAdminUsername")]
        public string LotusAdminName { get; set; }

        /// <summary>
        /// The lotus notes password.
        /// </summary>
        [ConfigurationMap("NotesAdminPassword")]
        public string LotusAdminPassword { get; set; }

        /// <summary>
        /// Separate from the Notes admin credentials above, each with its own configuration key.
        /// Null until set.
        /// </summary>
        [ConfigurationMap("NotesWindowsUserName")]
        public string LotusWindowsUserName { get; set; }

        /// <summary>
        /// Stored as plain text in this model, like the admin password mapped to
        /// NotesAdminPassword.
        /// </summary>
        [ConfigurationMap("NotesWindowsPassword")]
        public string LotusWindowsPassword { get; set; }
    }
}
