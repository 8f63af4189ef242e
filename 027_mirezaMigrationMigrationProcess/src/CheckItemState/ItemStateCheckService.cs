/*
 * Adapts three Google services to IItemStateCheckService. The importer admin service handles user
 * lookup, creation, service checks and special-state reporting. The exporter admin service handles
 * only EnsureIMAP, and the calendar resource service handles room lookup and creation. Any of the
 * three may be null. The Has* properties let callers test for that before use, because the
 * forwarding methods call through without their own null check.
 */
using mireza.Migration.Google;
using System.Collections.Generic;

namespace mireza.Migration.MigrationProcess.CheckItemState
{
    public class ItemStateCheckService : IItemStateCheckService
    {
        private GoogleAdminService _itemImporter;
        private GoogleAdminService _itemExporter;
        private GoogleCalendarResourceService _resourceCreator;

        public ItemStateCheckService(
            GoogleAdminService itemImporter,
            GoogleAdminService itemExporter,
            GoogleCalendarResourceService resourceCreator)
        {
            this._itemImporter = itemImporter;
            this.ItemExporter = itemExporter;
            this.ResourceCreator = resourceCreator;
        }

        /// <summary>
        /// Private wrappers over the fields; the constructor assigns the exporter and resource
        /// creator through them.
        /// </summary>
        private GoogleAdminService ItemExporter { get => _itemExporter; set => _itemExporter = value; }
        private GoogleCalendarResourceService ResourceCreator { get => _resourceCreator; set => _resourceCreator = value; }

        public bool HasImporter => _itemImporter != null;

        public bool HasExporter =>  ItemExporter != null;

        public bool HasResourceCreator => ResourceCreator != null;

        public UserCheckState UserExists(string userEmail)
        {
            return _itemImporter.UserExists(userEmail);
        }

        public void CheckCommonUserCheckStates(IItemStatistics statistics, string userEmail, UserCheckState userState)
        {
            // Unwraps IItemStatistics to the UserStatistics that the admin service expects.
            _itemImporter.CheckCommonUserCheckStates(statistics.UserStatistics, userEmail, userState);
        }

        public void CreateUser(string userEmail, string givenName, string familyName, string password)
        {
            _itemImporter.CreateUser(userEmail, givenName, familyName, password);
        }

        public bool CheckServices(Core.UserConfiguration user, out List<string> serviceErrors, out List<string> serviceExceptions)
        {
            // The out lists are filled by the admin service and passed straight back to the
            // caller.
            return _itemImporter.CheckServices(user, out serviceErrors, out serviceExceptions);
        }


        public void EnsureIMAP(string exportName)
        {
            ItemExporter.EnsureIMAP(exportName);
        }

        public bool ResourceExists(string importName)
        {
            return ResourceCreator.ResourceExists(importName);
        }

        public void CreateResource(string importName, string givenName, string familyName, string password)
        {
            ResourceCreator.CreateResource(importName, givenName, familyName, password);
        }
    }
}
