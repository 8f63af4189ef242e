/*
 * Stores a new random GUID as the instance id only when none exists, so repeated calls keep the
 * first id.
 */
using mireza.Common;
using System;

namespace PoweredBy.BA.Utilities
{
    public class InstanceIdHelper
    {
        public static void WriteInstanceId()
        {
            if (InstanceHelper.GetInstanceId() is null)
            {
                InstanceHelper.WriteInstanceId(Guid.NewGuid().ToString());
            }
        }
    }
}
