/*
 * Wraps the PowerShell calls and repository lookups used by the co-existence feature. The remote
 * methods build a script context through PowerShellFunctions.Contexts with the fixed relationship
 * name and certificate-based app credentials, then run it through the injected executor. They keep
 * only non-null PSObjects that have type names and members and map each one into a domain object.
 * An unsuccessful run becomes an Exception carrying the joined errors, which is logged and
 * rethrown. The extraction methods turn import and cleanup script output into result records
 * through ConvertPropertyValueToType. The remaining methods check availability, derive the
 * domain-pair id and read status and progress from the repository.
 */
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.PowerShell;
using mireza.Migration.PowerShell.Scripts;
using NLog;
using PoweredBy.Common.Models.CoExistence;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Models.CoExistence;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;

namespace PoweredBy.Domain.CoExistence
{
    public partial class OfficeCoExistenceUtils : IOfficeCoExistenceUtils
    {
        #region Fields
        private readonly IPowerShellFunctionExecutor _powerShellFunctionExecutor;
        private readonly IOfficeCoExistenceRepository _officeCoExistenceRepository;
        /// <summary>
        /// Passed as the first argument of every context built here; CreateCoExistenceRelationship
        /// also passes it as the last argument and picks the returned object whose Identity equals
        /// it.
        /// </summary>
        public const string ZENROVO_CO_EXISTENCE_RELATIONSHIP_NAME = "ZenroVoOrgSharing";
        /// <summary>
        /// Statuses where there needs to be a running process
        /// </summary>
        private readonly List<OfficeCoExistenceStatus> _runningProgressStatuses = new List<OfficeCoExistenceStatus>()
        {
            // A run is queued (the status a started run gets), prepares its data, then runs.
            OfficeCoExistenceStatus.Queueing,
            OfficeCoExistenceStatus.PreparingData,
            OfficeCoExistenceStatus.Started,
            // (ImportContactsNextIteration and CleanupContactsNextIteration stood here: no status of
            // OfficeCoExistenceStatus has those names and nothing sets them.)
            OfficeCoExistenceStatus.Canceling,
        };
        #endregion

        #region Constructors
        /// <summary>
        /// Both dependencies are required; a null for either throws ArgumentNullException, so no
        /// instance exists without them.
        /// </summary>
        public OfficeCoExistenceUtils(IPowerShellFunctionExecutor powerShellFunctionExecutor, IOfficeCoExistenceRepository officeCoExistenceRepository)
        {
            _powerShellFunctionExecutor = powerShellFunctionExecutor ?? throw new ArgumentNullException(nameof(powerShellFunctionExecutor));
            _officeCoExistenceRepository = officeCoExistenceRepository ?? throw new ArgumentNullException(nameof(officeCoExistenceRepository));
        }
        #endregion

        #region Loggers
        /// <summary>
        /// Uses the logger name "CloudStorage", the same one CloudStorageUtils uses, so both
        /// classes log under the same logger rules.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger("CloudStorage");
        #endregion

        #region Methods

        /// <summary>
        /// Gets co-existence relationships info from the exchange
        /// </summary>
        /// <param name="certificateString">base64 string of the certificate</param>
        /// <param name="appId">The registered application id in Azure</param>
        /// <param name="organization">The id of tenant to which azure app belongs</param>
        /// <param name="certificatePassword">Password of certificate</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public List<OfficeCoExistenceRelationship> GetCoExistenceRelationships(
            string certificateString,
            string appId,
            string organization,
            string certificatePassword)
        {
            // The catch logs and rethrows with throw;, keeping the stack trace, and it also logs
            // the Exception built below for an unsuccessful run.
            try
            {
                var context = PowerShellFunctions.Contexts.CoExistenceGetRelationships(
                    ZENROVO_CO_EXISTENCE_RELATIONSHIP_NAME,
                    certificateString,
                    appId,
                    organization,
                    certificatePassword);

                var result = _powerShellFunctionExecutor.Execute(context, true);
                if (result.Success)
                {
                    // A successful run with a null Result counts as having no relationships and
                    // returns an empty list; CreateCoExistenceRelationship throws in the same
                    // case.
                    if (result.Result != null)
                    {
                        logger.Trace($"PowerShell result : {result.Result.Count}");

                        // Drops null entries and objects lacking TypeNames or Members before
                        // parsing; for example, three results of which one is null yield two
                        // relationships.
                        var psObjects = result.Result
                            .Where(x => x != null && x.TypeNames != null && x.Members != null)
                            .ToList();
                        logger.Trace($"PsObjects count: {psObjects.Count()}");

                        var officeCoExistenceRelationships = psObjects
                            .Select(ParsePsObjectToOfficeCoExistenceRelationship)
                            .ToList();

                        return officeCoExistenceRelationships;
                    }
                    else
                    {
                        logger.Trace($"PowerShell result is null");
                        return new List<OfficeCoExistenceRelationship>();
                    }
                }
                else
                {
                    // Errors are joined one per line under the heading, so every script error
                    // appears in the single exception message.
                    string errors = string.Join(Environment.NewLine, result.Errors);
                    throw new Exception($"Getting co-existence relationships failed. Errors:" + Environment.NewLine + errors);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"GetCoExistenceRelationships failed.");
                throw;
            }
        }

        /// <summary>
        /// create exchange co-existence relationship between organization at remote domain and mailbox store
        /// </summary>
        /// <param name="certificateString">base64 string of the certificate</param>
        /// <param name="appId">The registered application id in Azure</param>
        /// <param name="organization">The id of tenant to which azure app belongs</param>
        /// <param name="certificatePassword">Password of certificate</param>
        /// <param name="domain">The federated domain name used to identify the
        //  federation trust of the remote partner's organization</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public OfficeCoExistenceRelationship CreateCoExistenceRelationship(
            string certificateString,
            string appId,
            string organization,
            string certificatePassword,
            string domain)
        {
            try
            {
                // The fixed relationship name goes in as both the first and the last argument of
                // this context.
                var context = PowerShellFunctions.Contexts.CoExistenceCreateRelationship(
                    ZENROVO_CO_EXISTENCE_RELATIONSHIP_NAME,
                    certificateString,
                    appId,
                    organization,
                    certificatePassword,
                    domain,
                    ZENROVO_CO_EXISTENCE_RELATIONSHIP_NAME);

                // Only a successful, non-null result reaches the matching step below; every other
                // path ends in an exception.
                var result = _powerShellFunctionExecutor.Execute(context, true);
                if (result.Success)
                {
                    if (result.Result != null)
                    {
                        logger.Trace($"PowerShell result : {result.Result.Count}");

                        var psObjects = result.Result
                            .Where(x => x != null && x.TypeNames != null && x.Members != null)
                            .ToList();
                        logger.Trace($"PsObjects count: {psObjects.Count()}");

                        // The match ignores case, so an Identity of "zenrovoorgsharing" is
                        // accepted. Other objects in the output are discarded. A null Identity
                        // compares as unequal and does not throw.
                        var officeCoExistenceRelationship = psObjects
                            .Select(ParsePsObjectToOfficeCoExistenceRelationship)
                            .ToList()
                            .FirstOrDefault(x => string.Compare(x.Identity, ZENROVO_CO_EXISTENCE_RELATIONSHIP_NAME, ignoreCase: true) == 0);

                        // No matching object throws, and the catch below logs and rethrows it, so
                        // callers never receive null.
                        if (officeCoExistenceRelationship == null)
                        {
                            throw new Exception($"Relationship object is null");
                        }

                        logger.Trace($"officeCoExistenceRelationship {officeCoExistenceRelationship}");

                        return officeCoExistenceRelationship;
                    }
                    else
                    {
                        // Unlike the get methods, a null result is an error here, because one
                        // created relationship is expected back.
                        throw new Exception($"PowerShell result is null");
                    }
                }
                else
                {
                    string errors = string.Join(Environment.NewLine, result.Errors);
                    throw new Exception($"Creating co-existence relationship failed. Errors:" + Environment.NewLine + errors);
                }
            }
            catch (Exception ex)
            {

                logger.Error(ex, $"Creating co-existence relationship.");
                throw;
            }
        }

        /// <summary>
        /// Returns an empty list for a null or empty input. Only objects with a property named
        /// exactly "ADPropertyResults" are mapped, and all others are dropped silently. Each field
        /// goes through ConvertPropertyValueToType, so a missing or differently typed value becomes
        /// null.
        /// </summary>
        public List<ImportContactResult> ExtractImportContactResultsFromPsObjects(ICollection<PSObject> psObjects)
        {
            try
            {
                List<ImportContactResult> result = new List<ImportContactResult>();

                if (psObjects != null && psObjects.Count > 0)
                {
                    logger.Trace("Extracting powershell results");
                    var extractObjects = psObjects
                        .Where(x => x != null && x.Properties != null && x.Properties.Any(by => by.Name == "ADPropertyResults"))
                        .ToList();

                    if (extractObjects != null)
                    {
                        // Each field is read under the name of the member it fills, except
                        // ADPropertyChanges, which is read from "ADPropertyCreateResults".
                        result = extractObjects.Select(extractObject => new ImportContactResult()
                        {
                            Type = ConvertPropertyValueToType<string>(extractObject, nameof(ImportContactResult.Type)),
                            Status = ConvertPropertyValueToType<string>(extractObject, nameof(ImportContactResult.Status)),
                            ADPropertyChanges = ConvertPropertyValueToType<ADPropertyChanges>(extractObject, name: "ADPropertyCreateResults"),
                            ADPropertyResults = ConvertPropertyValueToType<ImportContactADPropertyResults>(extractObject, nameof(ImportContactResult.ADPropertyResults)),
                            ADServer = ConvertPropertyValueToType<string>(extractObject, nameof(ImportContactResult.ADServer)),
                            ADObjectId = ConvertPropertyValueToType<string>(extractObject, nameof(ImportContactResult.ADObjectId)),
                            ExchangeObjectId = ConvertPropertyValueToType<string>(extractObject, nameof(ImportContactResult.ExchangeObjectId)),
                            ExchangeADObjectId = ConvertPropertyValueToType<string>(extractObject, nameof(ImportContactResult.ExchangeADObjectId)),
                            StatusReason = ConvertPropertyValueToType<string>(extractObject, nameof(ImportContactResult.StatusReason)),
                            InnerStatusMessage = ConvertPropertyValueToType<string>(extractObject, nameof(ImportContactResult.InnerStatusMessage)),
                            Warnings = ConvertPropertyValueToType<string>(extractObject, nameof(ImportContactResult.Warnings)),
                            Tasks = ConvertPropertyValueToType<string>(extractObject, nameof(ImportContactResult.Tasks)),
                        })
                        .ToList();
                    }
                }

                if (result == null)
                {
                    logger.Trace("Extract results is null -> Assign empty collection");
                    result = new List<ImportContactResult>();
                }

                return result;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Extraction filed");
                throw;
            }
        }

        /// <summary>
        /// Keeps the same objects as the import extraction: those with an "ADPropertyResults"
        /// property. Type and Status are read as int, so a value that is not a boxed int, such as
        /// the string "1", becomes 0.
        /// </summary>
        public List<CleanupContactResult> ExtractCleanupContactResultsFromPsObjects(ICollection<PSObject> psObjects)
        {
            try
            {
                List<CleanupContactResult> result = new List<CleanupContactResult>();

                if (psObjects != null && psObjects.Count > 0)
                {
                    logger.Trace("Extracting powershell results");
                    // The name test uses ==, so it is case-sensitive: a property named
                    // "adpropertyresults" would not select the object.
                    var extractObjects = psObjects.Where(x => x != null && x.Properties != null && x.Properties.Any(prop => prop.Name == "ADPropertyResults")).ToList();
                    if (extractObjects != null)
                    {
                        result = extractObjects.Select(extractObject => new CleanupContactResult()
                        {
                            Type = ConvertPropertyValueToType<int>(extractObject, nameof(CleanupContactResult.Type)),
                            Status = ConvertPropertyValueToType<int>(extractObject, nameof(CleanupContactResult.Status)),
                            StatusReason = ConvertPropertyValueToType<string>(extractObject, nameof(CleanupContactResult.StatusReason)),
                            RemoteObjectId = ConvertPropertyValueToType<string>(extractObject, nameof(CleanupContactResult.RemoteObjectId)),
                            ADServer = ConvertPropertyValueToType<string>(extractObject, nameof(CleanupContactResult.ADServer)),
                        }).ToList();
                    }
                }

                if (result == null)
                {
                    logger.Trace("Extract results is null -> Assign empty collection");
                    result = new List<CleanupContactResult>();
                }

                return result;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Extraction filed");
                throw;
            }
        }

        /// <summary>
        /// Convert property with literal value to specific type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="psObj"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private T ConvertPropertyValueToType<T>(PSObject psObj, string name)
        {
            // A missing member yields null through ?., which ends as default(T).
            var valueObj = psObj.Members[name]?.Value;

            //try to extract from baseobject first
            var baseObj = valueObj as PSObject;
            // When the member value is itself a PSObject, the value is looked up again under the
            // same name among that wrapper's properties. For example, member "Status" holding a
            // PSObject is resolved through that object's own "Status" property.
            if (baseObj != null)
            {
                valueObj = baseObj.Properties[name]?.Value;
                // Only a value that already is a T is returned; no conversion is tried, so a
                // string "5" requested as int gives 0.
                if (valueObj is T)
                {
                    return (T)valueObj;
                }
            }
            else
            {
                if (valueObj is T)
                {
                    return (T)valueObj;
                }
            }

            // default(T) is null for string and the other reference types, and 0 for int.
            return default(T);
        }

        /// <summary>
        /// Returns true only when the export platform is Exchange and the import platform is
        /// Office365. The export and import domains must also differ, and all four Exchange WS
        /// admin names and passwords must be non-empty. The domain comparison uses != and is
        /// case-sensitive, so "A.com" and "a.com" count as different. A null configuration throws
        /// NullReferenceException.
        /// </summary>
        public bool CoExistenceAvailable(Configuration configuration)
        {
            bool available = false;

            /*
             Prerequisites for coexistence exchangeWsToOffice365:
             1) Migration platform is export: Exchange ws and import: Office 365
             2) Source domain has different value from target subdomain
             3) Credentials for Exchange WS must be set
             */

            if (configuration.MigrationPlatform == MigrationPlatformExport.Exchange && configuration.MigrationPlatformImport == MigrationPlatformImport.Office365
                && configuration.ExportDomain != configuration.ImportDomain
                && !string.IsNullOrEmpty(configuration.ExchangeWsAdminName)
                && !string.IsNullOrEmpty(configuration.ExchangeWsAdminPassword)
                && !string.IsNullOrEmpty(configuration.ExchangeWsAdminNameExport)
                && !string.IsNullOrEmpty(configuration.ExchangeWsAdminPasswordExport))
            {
                available = true;
            }

            return available;
        }

        public bool CoExistenceExists(string sourceDomain, string destinationDomain)
        {
            // Uses the same id derivation as BuildCoExistenceId, so a record counts as existing
            // only if it was stored under that hashed pair.
            string coExistenceId = BuildCoExistenceId(sourceDomain, destinationDomain);

            var coExistence = _officeCoExistenceRepository.GetById(coExistenceId);

            return coExistence != null;
        }

        public string BuildCoExistenceId(string sourceDomain, string destinationDomain)
        {
            // Each domain is trimmed and lower-cased, and a null domain adds nothing. The two
            // parts are joined source first, with no separator, and hashed through
            // StringUtil.SHA1. So " A.com " and "a.com" give the same id, while swapping source
            // and destination gives a different one.
            return mireza.Common.StringUtil.SHA1(sourceDomain?.Trim().ToLowerInvariant() + destinationDomain?.Trim().ToLowerInvariant());
        }

        public void ResetCoExistenceProcessRunningStatuses()
        {
            // Exceptions are logged and swallowed, so callers continue even if the reset failed
            // and are not told about it.
            try
            {
                logger.Trace("Resetting coexistence statuses");
                _officeCoExistenceRepository.ResetRunningStatuses();
                logger.Trace("Statuses are reseted");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to reset coexistence statuses");
            }
        }

        /// <summary>
        /// Gets getting mail contacts from source domain (exchange on-prem)
        /// </summary>
        /// <param name="certificateString">base64 string of the certificate</param>
        /// <param name="appId">The registered application id in Azure</param>
        /// <param name="organization">The id of tenant to which azure app belongs</param>
        /// <param name="certificatePassword">Password of certificate</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public List<CoExistenceMailContact> GetMailContactsToImport(
            string certificateString,
            string appId,
            string organization,
            string certificatePassword)
        {
            // Follows the same pattern as GetCoExistenceRelationships, including the empty list
            // for a null result and the logged, rethrown exception for an unsuccessful run.
            try
            {
                var context = PowerShellFunctions.Contexts.CoExistenceGetMailContacts(
                    ZENROVO_CO_EXISTENCE_RELATIONSHIP_NAME,
                    certificateString,
                    appId,
                    organization,
                    certificatePassword);

                var result = _powerShellFunctionExecutor.Execute(context, true);
                if (result.Success)
                {
                    if (result.Result != null)
                    {
                        logger.Trace($"PowerShell result : {result.Result.Count}");

                        var psObjects = result.Result
                            .Where(x => x != null && x.TypeNames != null && x.Members != null)
                            .ToList();
                        logger.Trace($"PsObjects count: {psObjects.Count()}");

                        // Each filtered object becomes one contact, so the list has as many
                        // contacts as there were usable objects.
                        var contacts = psObjects
                            .Select(CreateContactFromRemotePSObject)
                            .ToList();

                        return contacts;
                    }
                    else
                    {
                        logger.Trace($"PowerShell result is null");
                        return new List<CoExistenceMailContact>();
                    }
                }
                else
                {
                    string errors = string.Join(Environment.NewLine, result.Errors);
                    throw new Exception($"Getting mail contacts failed. Errors:" + Environment.NewLine + errors);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"GetMailContactsToImport failed.");
                throw;
            }
        }

        /// <summary>
        /// Callers that already hold the progress steps can pass them to skip the repository call;
        /// only null triggers GetProgress. Returns true when any step is ImportMailContacts with
        /// Finished or FinishedWithWarning. A passed empty list gives false without loading
        /// anything.
        /// </summary>
        public bool IsCleanupContactsAvailable(string coExistenceId, IEnumerable<PoweredBy.DataAccess.Models.OfficeCoExistence.OfficeCoExistenceProgressEntry> progressSteps = null)
        {
            if (progressSteps == null)
            {
                progressSteps = _officeCoExistenceRepository.GetProgress(coExistenceId);
            }

            return progressSteps.Any(step =>
                step.Step == OfficeCoExistenceProgressStep.ImportMailContacts
                && (step.Status == OfficeCoExistenceProgressStepStatus.Finished || step.Status == OfficeCoExistenceProgressStepStatus.FinishedWithWarning));
        }

        /// <summary>
        /// Checks if co-existence process with id is in progress.
        /// </summary>
        /// <param name="coExistenceId"></param>
        /// <returns></returns>
        public bool IsCoExistenceInProgress(string coExistenceId)
        {
            var inProgress = false;
            // A missing record counts as not in progress rather than as an error.
            var coExistence = _officeCoExistenceRepository.GetById(coExistenceId);
            if (coExistence != null)
            {
                inProgress = IsCoExistenceInProgress(coExistence.Status);
            }

            return inProgress;
        }

        /// <summary>
        /// Checks if co-existence is active by given status.
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public bool IsCoExistenceInProgress(OfficeCoExistenceStatus status)
        {
            // True only for Queueing, PreparingData, Started or Canceling; every other status
            // gives false.
            return _runningProgressStatuses.Any(progressStatus => progressStatus == status);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Returns the addresses only when three things hold. The EmailAddresses member must hold a
        /// PSObject whose own EmailAddresses property is also a PSObject. The outer object's
        /// BaseObject must be an ArrayList. Its elements are then cast to string, so a non-string
        /// element throws InvalidCastException. Every other case returns an empty list, never null.
        /// A null psObj throws.
        /// </summary>
        internal static List<string> ExtractAlternativeEmailAddressesFromPSObject(PSObject psObj)
        {
            var members = psObj.Members;

            var emailAddressesName = "EmailAddresses";
            var emailAddressesObject = (members[emailAddressesName]?.Value as PSObject);
            if (emailAddressesObject != null)
            {
                if ((emailAddressesObject.Properties[emailAddressesName]?.Value as PSObject) != null)
                {
                    var arrayList = emailAddressesObject.BaseObject as ArrayList;
                    if (arrayList != null)
                    {
                        return arrayList.Cast<string>().ToList();
                    }
                    else
                    {
                        return new List<string>();
                    }
                }
            }

            return new List<string>();
        }
        #endregion
    }
}
