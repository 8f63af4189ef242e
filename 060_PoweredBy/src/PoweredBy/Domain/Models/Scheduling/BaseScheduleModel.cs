using MelveVia.Grpc.Common.Models;
using Newtonsoft.Json;

namespace PoweredBy.Domain.Models.Scheduling;

/// <summary>
/// Common base for schedule models; each derived type adds the trigger that decides when the run
/// starts.
/// </summary>
public abstract class BaseScheduleModel
{
    /// <summary>
    /// Gets or sets configuration request by customer id.
    /// </summary>
    public Guid ConfigurationId { get; set; }

    /// <summary>
    /// Gets or sets user context.
    /// </summary>
    public UserContext UserContext { get; set; }

    /// <inheritdoc />
    public override string ToString()
    {
        // Serializes the whole runtime object, so derived properties and the user context are
        // included in the text.
        return JsonConvert.SerializeObject(this);
    }
}
