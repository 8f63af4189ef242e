using NServiceBus;
using ObbeNo.Common;

namespace ObbeNo.MigrationInterface.NServiceBus
{
    /// <summary>
    /// Reply telling whether the Google token cache was cleared.
    /// </summary>
    public class ClearCacheGoogleTokenResponseWrapper : ResponseContainer<ActionResult<bool>>, IMessage
    {
    }
}
