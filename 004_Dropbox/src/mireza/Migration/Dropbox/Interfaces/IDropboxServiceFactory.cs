/*
 * Builds the reader and writer Dropbox services from one shared DropboxServiceInitArgs, so callers
 * can obtain either side.
 */
namespace mireza.Migration.Dropbox.Interfaces
{
    public interface IDropboxServiceFactory
    {
        IDropboxServiceReader CreateServiceReader(DropboxServiceInitArgs dropboxServiceInitArgs);
        IDropboxServiceWriter CreateServiceWriter(DropboxServiceInitArgs dropboxServiceInitArgs);
    }
}
