/*
 * Builds the reader and writer sides of a Dropbox service from the same init args.
 */
namespace mireza.Migration.Dropbox.Interfaces
{
    using mireza.Migration.Dropbox;

    public interface IDropboxServiceFactory
    {
        IDropboxServiceReader CreateServiceReader(IDropboxServiceInitArgs dropboxServiceInitArgs);

        IDropboxServiceWriter CreateServiceWriter(IDropboxServiceInitArgs dropboxServiceInitArgs);

    }
}
