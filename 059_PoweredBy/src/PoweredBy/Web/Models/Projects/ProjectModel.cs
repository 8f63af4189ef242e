/*
 * Describes one project for listing: its id, its domain and a selection flag. It also holds
 * settings flags for summary e-mails, archiving, SQLite history storage and full domain
 * statistics.
 */
using System;

namespace PoweredBy.Web.Models.Projects
{
    public class ProjectModel
    {
        public ProjectModel()
        {
        }

        public Guid Id { get; set; }

        public bool IsSelected { get; set; }

        public string Domain { get; set; }

        public bool SendSummaryEmailEnabled { get; set; }

        public bool IsArchived { get; set; }

        public bool StoreHistoryInSqlite { get; set; }

        public bool HasFullDomainStats { get; set; }

        /// <summary>The project has an enabled e-mail notification (set by ProjectsController.Index).</summary>
        public bool IsInErrorList { get; set; }
    }
}
