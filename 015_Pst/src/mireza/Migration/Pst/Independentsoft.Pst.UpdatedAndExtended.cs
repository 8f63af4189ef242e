/*
 * Reads recurrence data from PST item extended properties. One helper returns the raw recurrence
 * blob of an item, and the other collects the original and modified date-times from each embedded
 * attachment item.
 */
using Independentsoft.Pst;
using System.Collections.Generic;

namespace mireza.Migration.Pst
{
    public static class ExtendedPropertyHelper
    {
        public static class Constants
        {
            public static int ReccurenceBlobId1 = 0x8116;
            public static int ReccurenceBlobId2 = 0x8216;
            public static int OriginalDateTimeId = 0x8228;
            public static int ModifiedDateTimeId = 0x820D;
        }

        /// <summary>
        /// Returns the value of the first extended property whose numeric id matches either blob
        /// id, or null when none matches. Properties tagged by something other than an
        /// ExtendedPropertyId are skipped.
        /// </summary>
        public static byte[] GetReccurenceBlob(Item item)
        {
            foreach (var prop in item.ExtendedProperties)
            {
                int? propId = null;
                if (prop.Tag is ExtendedPropertyId tag_propertyId)
                {
                    propId = tag_propertyId.Id;
                }

                if (propId.HasValue && (propId == Constants.ReccurenceBlobId1 || propId == Constants.ReccurenceBlobId2))
                {
                    var result = prop.Value;
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// One ModifiedInstance is added per attachment that has an embedded item with a property
        /// list, even when neither date property is present, in which case its fields keep their
        /// defaults.
        /// </summary>
        public static List<Core.ModifiedInstance> GetModifiedInstances(Item item)
        {
            var main = new List<Core.ModifiedInstance>();
            foreach (var att in item.Attachments)
            {
                if (att != null
                    && att.EmbeddedItem != null
                    && att.EmbeddedItem.ExtendedProperties != null
                )
                {
                    var modifiedInstance = new Core.ModifiedInstance();
                    foreach (var prop in att.EmbeddedItem.ExtendedProperties)
                    {
                        if (prop.Tag is ExtendedPropertyId tag_propertyId)
                        {
                            var tag_longvalue = tag_propertyId.Id;
                            // If a date property appears more than once, the last occurrence wins.
                            if (tag_longvalue == Constants.ModifiedDateTimeId)
                            {
                                modifiedInstance.ModifiedDateTime = prop.GetDateTimeValue();
                            }
                            if (tag_longvalue == Constants.OriginalDateTimeId)
                            {
                                modifiedInstance.OriginalDateTime = prop.GetDateTimeValue();
                            }
                        }
                    }
                    main.Add(modifiedInstance);
                }
            }
            return main;
        }
    }
}
