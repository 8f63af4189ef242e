/*
 * Contract that receives what a vCard parse produces: contacts and groups are saved, group members
 * are saved with a switch for success counting, and failures or warnings are tracked against a
 * contact.
 */
using mireza.Migration.Core;
using System;

namespace mireza.Migration.Oracle.Communications
{
    public interface IOracleCommunicationsContactProcessor
    {
        void SaveContact(InternalContact contact);

        /// <summary>
        /// Track Failure
        /// </summary>
        /// <param name="contact"></param>
        /// <param name="ex"></param>
        void TrackFailure(InternalContact contact, Exception ex);

        /// <summary>
        /// Track Warning
        /// </summary>
        /// <param name="contact"></param>
        /// <param name="message"></param>
        void TrackWarning(InternalContact contact, string message);
        void SaveGroup(InternalGroup group);
        void SaveGroupMember(InternalGroupMember group, bool recordSuccessCount = true);
    }
}
