using Microsoft.Graph.Models;
using System;

namespace mireza.Migration.SharePoint
{
    /// <summary>
    /// Provides methods for handling ETag values in Microsoft Graph entities that implement <see cref="Entity"/>.
    /// </summary>
    public static class EtagHelper
    {
        /// <summary>
        /// Property name for OData ETag.
        /// </summary>
        public const string ODataEtagPropertyName = "@odata.etag";

        /// <summary>
        /// Retrieves the ETag value from the <see cref="Entity"/> object.
        /// </summary>
        /// <param name="entity">The entity from which to retrieve the ETag.</param>
        /// <returns>The ETag value as a string, or null if not set.</returns>
        /// <exception cref="ArgumentNullException">Thrown if the entity is null.</exception>
        public static string GetEtag(this Entity entity)
        {
            // As an extension method this can be called on a null reference, so the null check has
            // to be explicit.
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            // A missing extra-data bag is read as "no tag" rather than an error.
            if (entity.AdditionalData == null)
            {
                return null;
            }

            if (!entity.AdditionalData.TryGetValue(ODataEtagPropertyName, out var etagValue))
            {
                return null;
            }

            // A cast rather than "as", so a stored value that is not a string throws instead of
            // returning null.
            return (string)etagValue;
        }
    }
}
