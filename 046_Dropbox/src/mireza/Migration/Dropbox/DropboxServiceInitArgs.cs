using mireza.Common;
using mireza.Migration.Core;

namespace mireza.Migration.Dropbox
{
    /// <summary>
    /// Needed to pass along to Dropbox.
    /// </summary>
    public class DropboxServiceInitArgs : IDropboxServiceInitArgs
    {
        /// <summary>
        /// The maximum retry count.
        /// </summary>
        private readonly int _maxRetryCount;
        /// <summary>
        /// The user email.
        /// </summary>
        private readonly string _userEmail;
        /// <summary>
        /// The admin email.
        /// </summary>
        private readonly string _adminEmail;
        /// <summary>
        /// The client identifier.
        /// </summary>
        private readonly string _clientId;
        /// <summary>
        /// The configuration
        /// </summary>
        private Configuration _configuration;
        /// <summary>
        /// The Dropbox Token Wrapper for accessing tokens
        /// </summary>
        private IDropboxTokensWrapper _dropboxTokenWrapper;

        /// <summary>
        /// Initializes a new instance of the <see cref="DropboxServiceInitArgs"/> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="userEmailTeamFolder">The user email or Team Folder</param>
        /// <param name="isTeamFolder">is this folder a team folder.</param>
        /// <param name="dropboxTokenWrapper"></param>
        public DropboxServiceInitArgs(Configuration configuration, string userEmailTeamFolder, bool? isTeamFolder=null, IDropboxTokensWrapper dropboxTokenWrapper = null)
        {
            // The name is checked before the configuration, so an empty name reports that argument
            // even when the configuration is also null.
            ThrowIf.Argument.IsEmpty(userEmailTeamFolder, nameof(userEmailTeamFolder));
        
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));

            _userEmail = userEmailTeamFolder;

            // A bare name is widened to an address on the configured domain only when isTeamFolder
            // is explicitly false; null or true keeps the name as given.
            if (!StringUtil.IsValidEmail(UserEmail) && isTeamFolder.HasValue && !isTeamFolder.Value)
            {
                _userEmail = $"{UserEmail}@{configuration.DropboxDomain}";
                // If appending the domain still gives no valid address, the input is rejected
                // rather than treated as a team folder.
                if (!StringUtil.IsValidEmail(UserEmail))
                {
                    throw new DropboxExporterException($"{UserEmail} is neither a User nor a TeamFolder");
                }
            }
            _maxRetryCount = configuration.DropboxRetryCountExport;
            Configuration = configuration;
            _adminEmail = configuration.DropboxAdminEmailExport;
            // The client identifier is always empty for these arguments.
            _clientId = "";

            // A token wrapper passed in is used as is; otherwise one is built from the
            // configuration, which throws when the export admin email is empty.
            DropboxTokenWrapper = dropboxTokenWrapper ?? new DropboxTokensWrapper(configuration);

        }
        /// <summary>
        /// Gets the maximum retry count.
        /// </summary>
        public int MaxRetryCount { get { return _maxRetryCount; } }
        /// <summary>
        /// Gets the user email.
        /// </summary>
        public string UserEmail { get { return _userEmail; } }
        /// <summary>
        /// Gets the admin email.
        /// </summary>
        public string AdminEmail { get { return _adminEmail; } }
        /// <summary>
        /// Gets the client identifier.
        /// </summary>
        public string ClientId { get { return _clientId; } }
        /// <summary>
        /// Gets the configuration.
        /// </summary>
        public Configuration Configuration
        {
            get { return _configuration; }
            private set { _configuration = value; }
        }

        /// <summary>
        /// Gets the dropbox token wrapper
        /// </summary>
        public IDropboxTokensWrapper DropboxTokenWrapper
        {
            get => _dropboxTokenWrapper;
            set => _dropboxTokenWrapper = value;
        }
    }
}
