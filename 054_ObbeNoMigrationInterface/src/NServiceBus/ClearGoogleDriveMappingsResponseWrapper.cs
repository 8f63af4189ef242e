using NServiceBus;
using ObbeNo.Common;

namespace ObbeNo.MigrationInterface.NServiceBus
{
    /// <summary>
    /// Reply telling whether the Google Drive mappings were cleared.
    /// </summary>
    public class ClearGoogleDriveMappingsResponseWrapper : ResponseContainer<ActionResult<bool>>, IMessage
    {
    }
}
