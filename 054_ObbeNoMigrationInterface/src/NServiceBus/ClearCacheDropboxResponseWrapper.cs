using NServiceBus;
using ObbeNo.Common;

namespace ObbeNo.MigrationInterface.NServiceBus
{
    /// <summary>
    /// Reply telling whether the Dropbox cache was cleared.
    /// </summary>
    public class ClearCacheDropboxResponseWrapper : ResponseContainer<ActionResult<bool>>, IMessage
    {
    }
}
