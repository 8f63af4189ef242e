/*
 * Holds one matter record as an InternalBase object. It stores an identifier, a name, a long-text
 * description, a creation time, a hold identifier and a list of export search queries. Each string
 * starts empty and DateCreated starts at DateTimeUtility.EpochTime, so an unset value reads as
 * empty or epoch rather than null.
 */
using mireza.Common;

using System;
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    public class InternalMatter : InternalBase
    {
        private string m_matterId = string.Empty;
        private string m_name = string.Empty;
        private string m_description = string.Empty;
        private DateTime m_dateCreated = DateTimeUtility.EpochTime;
        private string m_holdId = string.Empty;
        /// <summary>
        /// Starts as an empty list so callers can add queries without a null check; the setter
        /// replaces it and accepts null.
        /// </summary>
        private List<VaultExportSearchQuery> m_exports = new List<VaultExportSearchQuery>();

        /// <summary>
        /// Passes nothing to InternalBase; the two-argument constructor below hands the
        /// configuration and user id to it.
        /// </summary>
        public InternalMatter()
        {

        }

        public InternalMatter(Configuration configuration, string userId) : base(configuration, userId)
        {

        }

        public string MatterId
        {
            get => this.m_matterId;
            set => this.m_matterId = value;
        }

        public string Name
        {
            get => this.m_name;
            set => this.m_name = value;
        }

        [LongText(true)]
        public string Description
        {
            get => this.m_description;
            set => this.m_description = value;
        }

        public DateTime DateCreated
        {
            get => this.m_dateCreated;
            set => this.m_dateCreated = value;
        }

        public string HoldId
        {
            get => this.m_holdId;
            set => this.m_holdId = value;
        }

        public List<VaultExportSearchQuery> Exports
        {
            get => this.m_exports;
            set => this.m_exports = value;
        }
    }
}
