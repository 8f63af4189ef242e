/*
 * Builds the list of UserConfiguration entries to migrate from Exchange recipients returned by
 * PowerShell. GetUserList runs two commands through the executor shared per domain: Get-QuickUser
 * supplies first and last names keyed by email address, and Get-QuickMailbox supplies the
 * mailboxes. Each mailbox is mapped by ProcessUserConfigurationFromPsObject and then given those
 * names where present. GetUserListFlamingo instead runs a separate function context with the
 * export admin credentials. It routes each returned object by its first type name either to the
 * single-entry mapping or to BuildMailUserConfiguration, which can yield a mail entry plus a drive
 * entry. Failures are logged and rethrown.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS.Powershell;
using mireza.Migration.PowerShell;
using mireza.Migration.PowerShell.Scripts;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Text;

namespace mireza.Migration.ExchangeWS
{
    /// <summary>
    /// Holds a claim on the shared executor for its domain, so dispose it to let the factory
    /// release that executor.
    /// </summary>
    public class ExchangeManagementService : IDisposable
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("ExchangeWsMigration");

        /// <summary>
        /// Only GetUserList and RunspaceInvoke check this flag. Setting it to false makes them
        /// throw ExchangeServerException, while GetUserListFlamingo ignores it.
        /// </summary>
        public bool SessionInitialised
        {
            get
            {
                return isSessionInitialised;
            }

            set
            {
                isSessionInitialised = value;
            }
        }

        private bool isSessionInitialised;
        private readonly PowerShellExecuter executer;
        private readonly string domain;

        public ExchangeManagementService(String domain)
        {
            this.domain = domain;
            // The factory hands out one executor per domain, so instances for the same domain
            // share it. Dispose releases it through the same domain key.
            executer = PowerShellExecutorFactory.GetSingleExecutor(domain);
            isSessionInitialised = true;
        }

        public void Dispose()
        {
            PowerShellExecutorFactory.DisposeSingleExecutor(domain);
        }

        public List<UserConfiguration> GetUserList(Configuration configuration)
        {
            logger.Debug("Starting export of Mailboxes");

            if (!isSessionInitialised)
            {
                throw new ExchangeServerException (Resource.ExceptionExchangeServiceNotInitialised);
            }

            try
            {
                List<UserConfiguration> usersToProcess = new List<UserConfiguration>() ;
                // Maps each email address to the names from Get-QuickUser. If an address appears
                // twice, the last entry's names win.
                Dictionary<string, UserNameEntry> quickTable = new Dictionary<string, UserNameEntry>();


                ICollection<PSObject> quickUserList = RunspaceInvoke("Get-QuickUser", "*");
                foreach (var quickUser in quickUserList)
                {
                    string emailAddress = (string)quickUser.Members["EmailAddress"].Value;
                    UserNameEntry entry = new UserNameEntry();
                    entry.SetGivenName((string)quickUser.Members["Firstname"].Value);
                    entry.SetFamilyName((string)quickUser.Members["Lastname"].Value);
                    quickTable[emailAddress] = entry;
                }


                // Each mailbox is mapped first. A null result (unsupported recipient type,
                // disallowed resource or missing WindowsEmailAddress) is dropped before the name
                // lookup.
                ICollection<PSObject> userList = RunspaceInvoke("Get-QuickMailbox", "*");
                foreach (var user in userList)
                {

                    UserConfiguration userToProcess = ProcessUserConfigurationFromPsObject(configuration, user);

                    if (userToProcess != null)
                    {
                        string MailName = (string)user.Members["EmailAddress"].Value;

                        // The lookup uses EmailAddress, not the WindowsEmailAddress used for the
                        // export name. Quick names replace the fallback names only when non-empty,
                        // so an empty first name keeps the import name.
                        if (quickTable.ContainsKey(MailName))
                        {
                            string givenn = quickTable[MailName].GetGivenName();
                            string family = quickTable[MailName].GetFamilyName();

                            if (!String.IsNullOrEmpty(givenn)) userToProcess.GivenName = givenn;
                            if (!String.IsNullOrEmpty(family)) userToProcess.FamilyName = family;
                        }

                        usersToProcess.Add(userToProcess);
                    }
                }

                logger.Debug("Completed export of Mailboxes");

                return usersToProcess;
            }
            catch (Exception e)
            {
                // Rethrows with the original stack after logging, so callers still see the
                // failure.
                logger.Warn("General Failure: Could not get the mailbox list " + e.Message);
                throw;
            }
        }

        public List<UserConfiguration> GetUserListFlamingo(Configuration configuration)
        {
            logger.Debug("Starting export of Mailboxes");

            // Runs outside the shared executer and skips the session flag check, authenticating
            // with the export admin credentials from configuration.
            PowerShellFunctionExecutor executor = new PowerShellFunctionExecutor();
            PowerShellFunctionContext context = PowerShellFunctions.Contexts.GetUserList(
                domain: domain,
                username: configuration.ExchangeWsAdminNameExport,
                pass: configuration.ExchangeWsAdminPasswordExport);


            try
            {
                PowerShellFunctionResult result = executor.Execute(context, true);

                if (result.Success)
                {
                    if (result.Result != null)
                    {
                        logger.Debug($"UserList size before build: {result.Result.Count}");

                        // Drops objects lacking TypeNames or Members, because
                        // BuildUserConfiguration reads the first type name and the member values.
                        IEnumerable<PSObject> filteredList = result.Result.Where(d => d != null && d.TypeNames != null && d.Members != null);
                        logger.Debug($"UserList size after filter #1: {filteredList.Count()}");

                        // SelectMany flattens the zero, one or two entries each object yields. For
                        // example, a User#Mailbox with a DomainUser adds two entries.
                        List<UserConfiguration> usersToProcess = filteredList.SelectMany(d => BuildUserConfiguration(configuration, d)).Where(  d =>  { return d != null; }).ToList();


                        return usersToProcess;
                    }

                    // A successful call with a null Result gives an empty list, not an error.
                    logger.Debug("No users found");
                    return new List<UserConfiguration>();
                }
                {
                    // Reached only when Success is false, since every path in the branch above
                    // returns. The errors are joined one per line into the message.
                    string errors = string.Join(Environment.NewLine, result.Errors);
                    throw new ExchangeServerException(Resource.ExceptionExchangeLoadingUsers + Environment.NewLine + errors);
                }
            }
            catch (Exception e)
            {
                // Also catches the ExchangeServerException thrown above, so that failure is logged
                // before it propagates.
                logger.Warn("General Failure: Could not get the mailbox list " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Picks a mapping by the object's first PowerShell type name. It returns a list so that
        /// every case, skipped ones included, fits the SelectMany in GetUserListFlamingo.
        /// </summary>
        private IList<UserConfiguration> BuildUserConfiguration(Configuration configuration, PSObject d)
        {
            string objectClass = d.TypeNames.FirstOrDefault();

            switch (objectClass)
            {
                case "User":
                {

                    UserConfiguration conf = ProcessUserConfigurationFromPsObject(configuration, d);

                    if (conf == null)
                    {
                        return new List<UserConfiguration>();
                    }

                    return new List<UserConfiguration>() { conf };
                }
                case "User#Mailbox":
                case "User#Contact":
                {
                    return BuildMailUserConfiguration(configuration, d);
                }
                default:
                {
                    // A missing type name arrives here as null from FirstOrDefault and, like
                    // unknown names, yields no entries.
                    logger.Warn("Unknown Type: " + objectClass + ". Skip");

                    return new List<UserConfiguration>();
                }
            }
        }

        /// <summary>
        /// Returns null to mean skip, and both callers drop nulls.
        /// </summary>
        private UserConfiguration ProcessUserConfigurationFromPsObject(Configuration configuration, PSObject user)
        {
            bool isMailbox = false;
            // With null-conditional access, a missing RecipientType falls to the default case and
            // the object is skipped.
            switch ((string)user.Members["RecipientType"]?.Value)
            {
                case "UserMailbox":
                {
                    isMailbox = true;
                    break;
                }

                // Rooms and equipment become calendar-only entries, subject to the platform check
                // below.
                case "UserRoom":
                case "UserEquipment":
                {
                    break;
                }

                default:
                {
                   return null;
                }
            }

            // Resources are kept only when the import platform allows resource migration.
            // Mailboxes pass this check in every case.
            if (!isMailbox && !PlatformHelper.IsResourceMigrationAllowed(configuration.MigrationPlatformImport))
            {
                return null;
            }

            string mailbox = user.Members["EmailAddress"]?.Value as string;
            logger.Trace("process mailbox : " + mailbox);

            // WindowsEmailAddress becomes the export name and object reference. Without it the
            // user is skipped.
            string primaryMailbox = user.Members["WindowsEmailAddress"]?.Value as string;
            if (string.IsNullOrEmpty(primaryMailbox))
            {
                logger.Warn("User has no WindowsEmailAddress! Mailbox: " + mailbox + "skip");
                return null;
            }

            // The import name is the local part before the first '@'. An address without '@' makes
            // IndexOf return -1, Substring throws, and the callers' catch logs and rethrows.
            string importMailBox = primaryMailbox.Substring(0, primaryMailbox.IndexOf("@", StringComparison.Ordinal));

            string firstName = user.Members["Firstname"]?.Value as string;
            string lastName = user.Members["Lastname"]?.Value as string;

            
            // A missing first or last name falls back to the import name, so neither name field is
            // left null or empty from missing input.
            UserConfiguration config = new UserConfiguration(configuration)
            {
                ExportName = primaryMailbox,
                ImportName = importMailBox,
                GivenName = string.IsNullOrEmpty(firstName) ? importMailBox : firstName,
                FamilyName = string.IsNullOrEmpty(lastName) ? importMailBox : lastName,
                ObjectType = isMailbox ? UserType.Mail : UserType.CalendarOnly, 
                ExportObjectType = isMailbox ? UserType.Mail : UserType.CalendarOnly,
                ProcessMail = true,
                ProcessCalendar = true,
                ProcessContacts = true,
                ProcessDocuments = true,
                ProcessUser = true,
                Password = PasswordGenerator.Generate(10),
                ObjectRef = primaryMailbox
            };
            return config;
        }

        /// <summary>
        /// Maps a mailbox or contact to a mail-user entry named by MailboxMoveTargetMDB. When
        /// DomainUser is set, it adds a second entry that migrates documents only.
        /// </summary>
        private IList<UserConfiguration> BuildMailUserConfiguration(Configuration configuration, PSObject mailUser)
        {
            // When importing into Exchange WS, the entries keep the MailUser and Drive types;
            // otherwise both are imported as plain mail.
            bool isMailbox = configuration.IsExchangeWsImport();
            string objectTypeName = mailUser.Members["MailboxMoveTargetMDB"]?.Value as string;
            logger.Trace("process mailbox : " + objectTypeName);


            string domainUser = mailUser.Members["DomainUser"]?.Value as string;
            string firstName = mailUser.Members["Firstname"]?.Value as string;

            List<UserConfiguration> result = new List<UserConfiguration>();

            var pr = new UserConfiguration(configuration)
            {
                ObjectType = isMailbox ? UserType.MailUser : UserType.Mail,
                ExportObjectType = UserType.MailUser,
                ExportName = objectTypeName,
                ImportName = objectTypeName,
                GivenName = firstName,
                ProcessMail = true,
                ProcessCalendar = true,
                ProcessContacts = false,
                ProcessDocuments = false,
                ProcessNotes = false,
                ProcessSites = false,
                ProcessTasks = false,
                ProcessUser = true,
                Password = PasswordGenerator.Generate(10),
                ObjectRef = objectTypeName

            };

            // Empty names fall back to the import name, as in
            // ProcessUserConfigurationFromPsObject.
            if (string.IsNullOrEmpty(pr.GivenName))
            {
                pr.GivenName = pr.ImportName;
            }

            if (string.IsNullOrEmpty(pr.FamilyName))
            {
                pr.FamilyName = pr.ImportName;
            }

            result.Add(pr);

            // The drive entry exports from DomainUser and imports under CONTENT_ plus the
            // move-target value, so a target X gives CONTENT_X. Its display name is "Drive for "
            // followed by the first name.
            if (!string.IsNullOrEmpty(domainUser) )
            {
                var u = new UserConfiguration(configuration)
                {
                    ObjectType = isMailbox ? UserType.Drive : UserType.Mail,
                    ExportObjectType = UserType.Drive,
                    ExportName = domainUser,
                    ImportName = $"CONTENT_{objectTypeName}",
                    GivenName = "Drive for ",
                    FamilyName = firstName,
                    ProcessMail = false,
                    ProcessCalendar = false,
                    ProcessContacts = false,
                    ProcessDocuments = true,
                    ProcessNotes = false,
                    ProcessSites = false,
                    ProcessTasks = false,
                    ProcessUser = true,
                    Password = PasswordGenerator.Generate(10),
                    ObjectRef = domainUser
                };

                result.Add(u);
            }

            return result;
        }

        [Obsolete("Debug method only")]
        public void PrintUser(String userName)
        {
        }


        /// <summary>
        /// Runs one command on the shared executor. Any reported error, or an empty result, counts
        /// as a failure.
        /// </summary>
        private ICollection<PSObject> RunspaceInvoke(String command, String mailbox)
        {
            logger.Debug("Starting PowerShell command execution");

            if (!isSessionInitialised)
            {
                throw new ExchangeServerException( Resource.ExceptionExchangeServiceNotInitialised);
            }

            IList errors;
            ICollection<PSObject> result = executer.RunspaceInvoke(string.Format(command, mailbox), out errors);
            // execution shuld never return errors !!
            if (errors.Count > 0 || result.Count == 0)
            {
                // The joined error text fills the resource message. When only the result was
                // empty, that text is an empty string.
                throw new ExchangeServerException(
                    string.Format(Resource.ExceptionExchangeLoadingUsers, PrintErrors(errors)));
            }

            logger.Debug(string.Format("Exiting RunspaceInvoke, found {0} items ", result.Count));
            return result;
        }


        /// <summary>
        /// Joins the error texts with ", " and no leading separator: errors A and B give "A, B",
        /// and no errors give an empty string.
        /// </summary>
        private static string PrintErrors(IList errors)
        {
            StringBuilder sb = new StringBuilder();
            string comma = string.Empty;
            foreach (PSObject error in errors)
            {
                sb.Append(comma);
                sb.Append(error.ToString());
                comma = ", ";
            }

            return sb.ToString();
        }

        /// <summary>
        /// Holds the Get-QuickUser names for one email address until GetUserList matches them to
        /// mailboxes.
        /// </summary>
        private sealed class UserNameEntry
        {
            private string givenName;
            private string familyName;

            public string GetGivenName()
            {
                return givenName;
            }

            public void SetGivenName(string value)
            {
                givenName = value;
            }

            public string GetFamilyName()
            {
                return familyName;
            }

            public void SetFamilyName(string value)
            {
                familyName = value;
            }
        }
    }
}
