/*
 * Storage options for the SharePoint migration API; only the first two carry Description labels.
 */
using System.ComponentModel;

namespace mireza.Common
{
    public enum SharePointMigrationApiStorage
    {
        [Description("Office 365")]
        AzureOffice365,

        [Description("Azure Hosted")]
        AzureHosted,
        None,
        Queue
    }

}
