/*
 * Looks up specific extended properties on a PST item by numeric ID. GetReccurenceBlob returns the
 * raw bytes of the first matching property, and GetModifiedInstances gathers date pairs from items
 * embedded in attachments.
 */
using mireza.Migration.Core;
using Independentsoft.Pst;
using System.Collections.Generic;

namespace mireza.Migration.Pst
{
    public static class ExtendedPropertyHelper
    {
        /// <summary>
        /// These IDs are compared only with properties tagged by ExtendedPropertyId, so properties
        /// with any other tag kind never match.
        /// </summary>
        public static class Constants
        {
            public static int ReccurenceBlobId1 = 0x8116;
            public static int ReccurenceBlobId2 = 0x8216;

            public static int OriginalDateTimeId = 0x8228;
            public static int ModifiedDateTimeId = 0x820D;
        }

        public static byte[] GetReccurenceBlob(Independentsoft.Pst.Item item)
        {
            // Properties are checked in collection order, and the first one carrying either ID
            // wins. A null result means no such property exists.
            foreach(var prop in item.ExtendedProperties)
            {
                int? propId = null;

                if (prop.Tag is ExtendedPropertyId id)
                    propId = id.Id;

                if (propId != null && 
                    (propId == Constants.ReccurenceBlobId1 || propId == Constants.ReccurenceBlobId2))
                {
                    return prop.Value;
                }
            }

            return null;
        }

        public static List<ModifiedInstance> GetModifiedInstances(Independentsoft.Pst.Item item)
        {
            var instances = new List<ModifiedInstance>();

            foreach (var attachment in item.Attachments)
            {
                // An attachment without an embedded item, or without a property list on it, adds
                // nothing to the result.
                if (attachment != null && attachment.EmbeddedItem != null && attachment.EmbeddedItem.ExtendedProperties != null)
                {
                    var modInst = new ModifiedInstance();
                    foreach (var prop in attachment.EmbeddedItem.ExtendedProperties)
                    {
                        if (prop.Tag is ExtendedPropertyId id)
                        {
                            var propId = id.Id;

                            // If an ID appears more than once, the value read last wins.
                            if (propId == Constants.ModifiedDateTimeId)
                        {
                                modInst.ModifiedDateTime = prop.GetDateTimeValue();
                            }

                            if (propId == Constants.OriginalDateTimeId)
                            {
                                modInst.OriginalDateTime = prop.GetDateTimeValue();
                            }
                        }
                    }

                    // An instance is added for each qualifying attachment even when neither ID is
                    // found, so both dates can be left unset.
                    instances.Add(modInst);
                }
            }

            return instances;
        }
    }
}
