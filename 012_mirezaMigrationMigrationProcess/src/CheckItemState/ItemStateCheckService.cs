using mireza.Migration.Core;
using mireza.Migration.Google;
using System.Collections.Generic;

namespace mireza.Migration.MigrationProcess.CheckItemState
{
    /// <summary>
    /// A service referring to the Google services to check the state of migration items
    /// </summary>
    public class ItemStateCheckService : IItemStateCheckService
    {
        private GoogleAdminService _importAdminService;
        private GoogleAdminService _exportAdminService;
        private GoogleCalendarResourceService _resourceCalendarService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemStateCheckService"/> class.
        /// </summary>
        /// <param name="itemImporter">The item importer.</param>
        /// <param name="itemExporter">The item exporter.</param>
        /// <param name="resourceCreator">The resource creator.</param>
        public ItemStateCheckService(GoogleAdminService itemImporter, GoogleAdminService itemExporter, GoogleCalendarResourceService resourceCreator)
        {
            this._importAdminService = itemImporter;
            this.ExportAdminService = itemExporter;
            this.ResourceCalendarService = resourceCreator;
        }

        private GoogleAdminService ExportAdminService
        {
            get
            {
                return this._exportAdminService;
            }

            set
            {
                this._exportAdminService = value;
            }
        }

        private GoogleCalendarResourceService ResourceCalendarService
        {
            get
            {
                return this._resourceCalendarService;
            }

            set
            {
                this._resourceCalendarService = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ItemStateCheckService"/> has importer.
        /// </summary>
        /// <value><c>true</c> if has importer; otherwise, <c>false</c>.</value>
        public bool HasImporter { get { return this._importAdminService != null; } }
        /// <summary>
        /// Gets a value indicating whether this <see cref="ItemStateCheckService"/> has exporter.
        /// </summary>
        /// <value><c>true</c> if has exporter; otherwise, <c>false</c>.</value>
        public bool HasExporter { get { return this.ExportAdminService != null; } }
        /// <summary>
        /// Gets a value indicating whether this instance has resource creator.
        /// </summary>
        /// <value><c>true</c> if this instance has resource creator; otherwise, <c>false</c>.</value>
        public bool HasResourceCreator { get { return this.ResourceCalendarService != null; } }

        #region for user services

        /// <summary>
        /// Users the exists.
        /// </summary>
        /// <param name="userEmail">The user email.</param>
        /// <returns>UserCheckState.</returns>
        public UserCheckState UserExists(string userEmail)
        {
            // Every user lookup and user creation goes through the import admin service; the
            // export service is used only to enable IMAP.
            return this._importAdminService.UserExists(userEmail);
        }

        /// <summary>
        /// Checks the common user check states.
        /// </summary>
        /// <param name="statistics">The statistics.</param>
        /// <param name="userEmail">The user email.</param>
        /// <param name="userState">The user state.</param>
        public void CheckCommonUserCheckStates(IItemStatistics statistics, string userEmail, UserCheckState userState)
        {
            // The wrapper is unwrapped to pass on the UserStatistics it holds. Any other
            // implementation is cast directly and throws InvalidCastException if it is not a
            // UserStatistics.
            var itemStatistics = statistics as ItemStatistics;
            var userStatistics = itemStatistics != null ? itemStatistics.Statistics : (UserStatistics)statistics;
            this._importAdminService.CheckCommonUserCheckStates(userStatistics, userEmail, userState);
        }

        /// <summary>
        /// Creates the user.
        /// </summary>
        /// <param name="userEmail">The user email.</param>
        /// <param name="givenName">The given name.</param>
        /// <param name="familyName">The family name.</param>
        /// <param name="password">The password.</param>
        public void CreateUser(string userEmail, string givenName, string familyName, string password)
        {
            this._importAdminService.CreateUser(userEmail, givenName, familyName, password);
        }

        /// <summary>
        /// Checks the services.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="serviceErrors">The service errors.</param>
        /// <param name="serviceExceptions">The service exceptions.</param>
        /// <returns><c>true</c> if services are enabled, <c>false</c> otherwise.</returns>
        public bool CheckServices(UserConfiguration user, out List<string> serviceErrors, out List<string> serviceExceptions)
        {
            // Both out lists are filled by the admin service, and the caller joins them into the
            // failure message.
            return this._importAdminService.CheckServices(user, out serviceErrors, out serviceExceptions);
        }

        /// <summary>
        /// Ensures the IMAP is enabled.
        /// </summary>
        /// <param name="exportName">Name of the export.</param>
        public void EnsureIMAP(string exportName)
        {
            // Acts on the source account, so it takes the export name rather than the import
            // email.
            this.ExportAdminService.EnsureIMAP(exportName);
        }

        #endregion

        #region for calendar resource services

        /// <summary>
        /// Determines whether [is exists resource] [the specified import name].
        /// </summary>
        /// <param name="importName">Name of the import.</param>
        /// <returns>true if there is a resource, false otherwise.</returns>
        public bool ResourceExists(string importName)
        {
            // Resources are looked up by import name, not by an address built from it.
            return this.ResourceCalendarService.ResourceExists(importName);
        }

        /// <summary>
        /// Creates the resource.
        /// </summary>
        /// <param name="importName">Name of the import.</param>
        /// <param name="givenName">Name of the given.</param>
        /// <param name="familyName">Name of the family.</param>
        /// <param name="password">The password.</param>
        public void CreateResource(string importName, string givenName, string familyName, string password)
        {
            this.ResourceCalendarService.CreateResource(importName, givenName, familyName, password);
        }
        #endregion
    }
}
