using PoweredBy.Domain.Models.CoExistence;
using mireza.Migration.Core;
using PoweredBy.Common.Models.CoExistence;
using PoweredBy.DataAccess.Models.OfficeCoExistence;
using System.Collections.Generic;
using System.Management.Automation;

namespace PoweredBy.Domain.CoExistence
{
    /// <summary>
    /// Operations for Office 365 coexistence. A coexistence is identified by a source domain and a
    /// destination domain.
    /// </summary>
    public interface IOfficeCoExistenceUtils
    {
        /// <summary>
        /// Takes the credentials of a destination Office365 platform and uses them on that platform
        /// to obtain a collection of CoExistenceRelationship objects.
        /// </summary>
        List<OfficeCoExistenceRelationship> GetCoExistenceRelationships(string certificateString, string appId,
            string organization, string certificatePassword);

        /// <summary>
        /// Takes the credentials of a destination Office365 platform and uses them to create a new Office 365 Hybrid Domain
        /// relationship on the Office 365 platform
        /// </summary>
        OfficeCoExistenceRelationship CreateCoExistenceRelationship(string certificateString, string appId,
            string organization, string certificatePassword, string domain);

        /// <summary>
        /// Reports whether coexistence can be set up for the given configuration.
        /// </summary>
        bool CoExistenceAvailable(Configuration configuration);

        bool CoExistenceExists(string sourceDomain, string destinationDomain);

        /// <summary>
        /// Combines the two domains into the id that the other members accept as coExistenceId. The
        /// argument order matters, since source and destination are separate parameters.
        /// </summary>
        string BuildCoExistenceId(string sourceDomain, string destinationDomain);

        /// <summary>
        /// Extracts import contact results from collection of PSObjects received as result after executing
        /// PowerShell script
        /// </summary>
        /// <param name="psObjects">PSObjects</param>
        /// <returns>List of import contact results</returns>
        List<ImportContactResult> ExtractImportContactResultsFromPsObjects(ICollection<PSObject> psObjects);

        /// <summary>
        /// Counterpart of ExtractImportContactResultsFromPsObjects that reads the results of a
        /// cleanup script.
        /// </summary>
        List<CleanupContactResult> ExtractCleanupContactResultsFromPsObjects(ICollection<PSObject> psObjects);

        /// <summary>
        /// Uses the same certificate and app credentials as GetCoExistenceRelationships.
        /// </summary>
        List<CoExistenceMailContact> GetMailContactsToImport(string certificateString, string appId, 
            string organization, string certificatePassword);

        /// <summary>
        /// progressSteps is optional. When it is null, the steps are expected to be looked up from
        /// coExistenceId.
        /// </summary>
        bool IsCleanupContactsAvailable(string coExistenceId, IEnumerable<OfficeCoExistenceProgressEntry> progressSteps = null);

        bool IsCoExistenceInProgress(string coExistenceId);

        /// <summary>
        /// Overload that takes an already known status, so no lookup by id is needed.
        /// </summary>
        bool IsCoExistenceInProgress(OfficeCoExistenceStatus status);

        /// <summary>
        /// Resets statuses of all Co-Existence object from RUNNING state to NOT_RUNNING state
        /// </summary>
        void ResetCoExistenceProcessRunningStatuses();
    }
}
