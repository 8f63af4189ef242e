using System.Collections.Generic;

namespace mireza.Migration.Core
{
    /// <summary>
    /// An item (appointment, task) that carries attachments.
    /// </summary>
    public interface IHasAttachments
    {
        List<ItemAttachment> Attachments { get; set; }

        bool HasAttachments { get; }
    }
}
