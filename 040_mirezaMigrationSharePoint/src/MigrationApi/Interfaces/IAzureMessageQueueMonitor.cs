/*
 * Declares start-up, error surfacing and cancellation for monitoring the migration message queue;
 * Initialise has a default message text and a force flag that defaults to false.
 */
using System.Collections.Generic;
using mireza.Migration.SharePoint.MigrationApi.Models;

namespace mireza.Migration.SharePoint.MigrationApi.Interfaces
{
    public interface IAzureMessageQueueMonitor
    {
        void Initialise(string message = "Initialise Message Queue", bool force = false);
        void ThrowIfError();
        void CancelMonitorMigrationQueue();
    }
}
