using mireza.Migration.Core;
using mireza.Migration.Dropbox.Interfaces;

namespace mireza.Migration.Dropbox
{
    /// <summary>
    /// Creates a Reader for the Dropbox.
    /// </summary>
    public class DropboxServiceFactory : IDropboxServiceFactory
    {
        /// <summary>
        /// Needed to Retrieve the User list to check if the User is an Admin.
        /// </summary>
        private readonly Configuration _configuration;

        /// <summary>
        /// Initializes a new instance of the <see cref="DropboxServiceFactory"/> class.
        /// </summary>
        /// <param name="configuration"></param>
        public DropboxServiceFactory(Configuration configuration)
        {
            // The configuration is kept so that each reader built here gets the same instance;
            // writers are built from the init args alone.
            _configuration = configuration;
        }

        /// <summary>
        /// Creates the service reader.
        /// </summary>
        /// <param name="dropboxServiceInitArgs">The service initialize arguments.</param>
        /// <returns></returns>
        public IDropboxServiceReader CreateServiceReader(IDropboxServiceInitArgs dropboxServiceInitArgs)
        {
            // A reader builds its own writer through a new factory, so each call here yields a
            // reader with a separate writer.
            return new DropboxServiceReader(_configuration, dropboxServiceInitArgs);
        }

        /// <summary>
        /// Creates the service writer.
        /// </summary>
        /// <param name="dropboxServiceInitArgs">The service initialize arguments.</param>
        /// <returns></returns>
        public IDropboxServiceWriter CreateServiceWriter(IDropboxServiceInitArgs dropboxServiceInitArgs)
        {
            return new DropboxServiceWriter(dropboxServiceInitArgs);
        }
    }
}
