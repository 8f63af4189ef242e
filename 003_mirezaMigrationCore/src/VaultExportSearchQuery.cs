using System;
using mireza.Common.Status;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Audit Log object for a Vault Export or Hold Search.
    /// </summary>
    public class VaultExportSearchQuery
    {

        /// <summary>
        /// DateCreated is not set here, so it stays DateTime.MinValue until a caller assigns it.
        /// </summary>
        public VaultExportSearchQuery()
        {

        }
        #region Properties

        /// <summary>
        /// Uniqueness of this Vault export search request (hex value)
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Start Date Limitation for the search
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// End Date Limitation for the search
        /// </summary>
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// What TimeZone do the export be performed for.
        /// </summary>
        public string TimeZone { get; set; }

        /// <summary>
        /// The search terms used for this search.
        /// </summary>
        public string SearchTerm { get; set; }

        /// <summary>
        /// UserId Export
        /// </summary>
        public string Account { get; set; }

        /// <summary>
        /// Corpus like Mail for the search
        /// </summary>
        public string Corpus { get; set; }

        /// <summary>
        /// Search Method used for the search.
        /// </summary>
        public string SearchMethod { get; set; }

        /// <summary>
        /// Scope that was used in the Search
        /// </summary>
        public string DataScope { get; set; }

        /// <summary>
        /// Datetime this request wass created
        /// </summary>
        public System.DateTime DateCreated { get; set; }
        #endregion


    }
}
