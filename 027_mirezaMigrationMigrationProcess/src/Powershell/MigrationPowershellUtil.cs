namespace mireza.Migration.MigrationProcess.Powershell
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using mireza.Common;
    using mireza.Migration.Core;
    using mireza.Migration.PowerShell;
    using NLog;

    #region Public Classes

    /// <summary>
    /// Bundles everything one PowerShell run needs, so the public entry points can share one
    /// executor.
    /// </summary>
    public class ExecutePowershellParameters
    {
        #region Public Properties

        public Configuration Configuration { get; set; }

        public UserConfiguration MigrationItem { get; set; }

        public string Script { get; set; }

        /// <summary>
        /// ExecutePowerShellPipeline may add a validate-SSL entry to this list, so it must not be
        /// null and the caller sees the change.
        /// </summary>
        public List<NameValueStringPair> ReplacementVars { get; set; }

        public string Step { get; set; }

        /// <summary>
        /// When set, an exception is rethrown after it has been logged and recorded instead of
        /// being turned into a failed result.
        /// </summary>
        public bool ThrowException { get; set; }

        /// <summary>
        /// When set, a successful run also marks the user's statistics Complete for this step.
        /// </summary>
        public bool CheckUsersOnly { get; set; }

        /// <summary>
        /// Session setup and teardown calls run the script on every executor of the domain, not
        /// just one.
        /// </summary>
        public bool IsInitOrTeardownSessionCall { get; set; }

        public bool UseLegacyExecution { get; set; }

        #endregion
    }

    /// <summary>
    ///     Utility class holding methods for execution of powershell scripts.
    /// </summary>
    public static class MigrationPowershellUtil
    {
        #region Static Fields

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared by all callers, so at most one PowerShell pipeline runs at a time in this
        /// process.
        /// </summary>
        private static readonly object SyncObject = new object();

        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     Tries to run the exchange Ws init script and ensure certain users is the users should be checked or created ane the initlize script exists.
        /// </summary>
        /// <param name="configuration">
        ///     The configuration.
        /// </param>
        /// <param name="checkUsersOnly">
        ///     if set to <c>true</c> [check users only].
        /// </param>
        /// <param name="isImport">
        ///     if set to <c>true</c> [is import].
        /// </param>
        /// <returns>
        ///     True if the script ran without fail, false if no script ran or failed.
        /// </returns>
        public static PowershellExecuteResult TryRunInitScriptExchange(Configuration configuration, bool checkUsersOnly, bool isImport = true)
        {
            // Starts as success, so a missing or non Exchange WS import configuration counts as
            // "nothing to do" rather than as a failure.
            var result = new PowershellExecuteResult(true);
            if ((configuration != null) && configuration.IsExchangeWsImport())
            {
                result = MigrationPowershellUtil.TryRunInitScript(configuration, checkUsersOnly, configuration.ExchangeWsCreateUsers, isImport);
            }

            return result;
        }

        /// <summary>
        ///     Tries to run the Init script and ensures the checkusersOnly or createUser are true and the script exists.
        /// </summary>
        /// <param name="configuration">
        ///     The configuration.
        /// </param>
        /// <param name="checkUsersOnly">
        ///     if set to <c>true</c> [check users only].
        /// </param>
        /// <param name="createUser">
        ///     if set to <c>true</c> [create user].
        /// </param>
        /// <param name="isImport">
        ///     if set to <c>true</c> [is import].
        /// </param>
        /// <returns>
        ///     True if the script ran without fail, false if no script ran or failed.
        /// </returns>
        public static PowershellExecuteResult TryRunInitScript(Configuration configuration, bool checkUsersOnly, bool createUser, bool isImport = true)
        {
            // Defaults to success when there are no users to check or create and no delegates to
            // migrate, so nothing runs.
            var result = new PowershellExecuteResult(true);
            if (checkUsersOnly || createUser || PlatformHelper.ShouldMigrateDelegates(configuration))
            {
                // Exchange Online uses its own OAuth init command; other Exchange targets use the
                // plain init command.
                if (configuration.IsExchangeOnline(isImport))
                {
                    result = MigrationPowershellUtil.RunInitScript(configuration, checkUsersOnly, AppDomainConstants.InitScriptExchangeOnlineOAuthCommand, isImport);
                }
                else
                {
                    result = MigrationPowershellUtil.RunInitScript(configuration, checkUsersOnly, AppDomainConstants.InitScriptCommand, isImport);
                }
            }

            return result;
        }

        /// <summary>
        ///     Runs the initialize script.
        /// </summary>
        /// <param name="configuration">
        ///     The configuration.
        /// </param>
        /// <param name="checkUsersOnly">
        ///     if set to <c>true</c> [check users only].
        /// </param>
        /// <param name="script">
        ///     The script.
        /// </param>
        /// <param name="isImport">
        ///     if set to <c>true</c> [is import].
        /// </param>
        /// <param name="throwException">
        ///     if set to <c>true</c> [throw exception].
        /// </param>
        /// <returns>
        ///     The <see cref="PowershellExecuteResult" />.
        /// </returns>
        public static PowershellExecuteResult RunInitScript(Configuration configuration, bool checkUsersOnly, string script, bool isImport = true, bool throwException = false)
        {
            var result = new PowershellExecuteResult(true);

            {
                // A null item gives session-wide variables, not ones for a single user.
                var replacementVariables = PsReplacementVariables.GetReplacementVariables(configuration, null, isImport);

                result = MigrationPowershellUtil.ExecutePowerShellPipeline(
                    new ExecutePowershellParameters
                    {
                        CheckUsersOnly = checkUsersOnly,
                        Configuration = configuration,
                        ReplacementVars = replacementVariables,
                        Script = script,
                        Step = AppDomainConstants.InitScriptStep,
                        IsInitOrTeardownSessionCall = true,
                        ThrowException = throwException,
                        UseLegacyExecution = true
                    },
                    isImport);
            }

            return result;
        }

        /// <summary>
        ///     Checks if run init script.
        /// </summary>
        /// <param name="configuration">
        ///     The configuration.
        /// </param>
        /// <param name="checkUsersOnly">
        ///     if set to <c>true</c> [check users only].
        /// </param>
        /// <param name="createUser">
        ///     if set to <c>true</c> [create user].
        /// </param>
        /// <returns>
        ///     <c>true</c> if it is -otherwise <c>false</c>.
        /// </returns>
        public static bool CheckRunInitScript(Configuration configuration, bool checkUsersOnly, bool createUser)
        {
            // Mirrors the conditions of TryRunInitScriptExchange and TryRunInitScript without
            // running anything.
            if ((configuration != null) && configuration.IsExchangeWsImport())
            {
                if (checkUsersOnly || createUser || PlatformHelper.ShouldMigrateDelegates(configuration))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        ///     Tries to run the pre migration script exchange if it is exchange import, not group migration or ms team import.
        /// </summary>
        /// <param name="configuration">
        ///     The configuration.
        /// </param>
        /// <param name="item">
        ///     The item.
        /// </param>
        /// <param name="checkUsersOnly">
        ///     if set to <c>true</c> [check users only].
        /// </param>
        public static void TryRunPreMigrationScriptExchange(Configuration configuration, UserConfiguration item, bool checkUsersOnly)
        {
            // Group, public folder and Teams group imports have no user to check or create, so
            // they are skipped.
            if ((configuration != null) && configuration.IsExchangeWsImport() && !item.IsGroupOrPublicFolder() && !item.IsMicrosoftTeamGroupImport())
            {
                MigrationPowershellUtil.TryRunPreMigrationScript(configuration, item, checkUsersOnly);
            }
        }

        /// <summary>
        ///     Tries to run the pre migration script.
        /// </summary>
        /// <param name="configuration">
        ///     The configuration.
        /// </param>
        /// <param name="item">
        ///     The item.
        /// </param>
        /// <param name="checkUsersOnly">
        ///     if set to <c>true</c> [check users only].
        /// </param>
        public static void TryRunPreMigrationScript(Configuration configuration, UserConfiguration item, bool checkUsersOnly)
        {
            // Status is set to InProgress and the fail flag cleared before either script runs, so
            // an earlier failure never carries over.
            const bool useLegacyExecution = true;
            var userStatistics = StatisticsManager.GetUserStatistics(configuration, item.ImportName);
            userStatistics?.UpdateStatus(AppDomainConstants.PreScriptStatus, MigrationState.InProgress);
            item.PreMigrationStepFail = false;
            // Check-only mode only verifies that the user exists. Creation runs only when user
            // creation is configured; otherwise nothing runs and the status stays InProgress.
            if (checkUsersOnly)
            {
                var result = MigrationPowershellUtil.ExecutePowerShellPipeline(
                    new ExecutePowershellParameters
                    {
                        Configuration = configuration,
                        MigrationItem = item,
                        CheckUsersOnly = checkUsersOnly,
                        ReplacementVars = PsReplacementVariables.GetReplacementVariables(configuration, item, true),
                        Script = AppDomainConstants.UserExistsScriptCommand,
                        Step = AppDomainConstants.PreScriptStep,
                        UseLegacyExecution = useLegacyExecution
                    });
                if (!result.Success)
                {
                    // The script's error text becomes the user's status, and the failure flag is
                    // passed on through the item.
                    userStatistics?.UpdateStatus(result.ErrorMessage, MigrationState.Failed);
                    {
                        item.PreMigrationStepFail = true;
                    }
                }
            }
            else if (configuration.ExchangeWsCreateUsers)
            {
                var result = MigrationPowershellUtil.ExecutePowerShellPipeline(
                    new ExecutePowershellParameters
                    {
                        Configuration = configuration,
                        MigrationItem = item,
                        CheckUsersOnly = checkUsersOnly,
                        ReplacementVars = PsReplacementVariables.GetReplacementVariables(configuration, item, true),
                        Script = AppDomainConstants.CreateUserScriptCommand,
                        Step = AppDomainConstants.UserCreateStep,
                        UseLegacyExecution = useLegacyExecution
                    });
                if (!result.Success)
                {
                    userStatistics?.UpdateStatus(result.ErrorMessage, MigrationState.Failed);
                    item.PreMigrationStepFail = true;
                }
            }
        }

        /// <summary>
        ///     Tries the run the finalize script if exchange import, not group migration or ms team import.
        /// </summary>
        /// <param name="configuration">
        ///     The configuration.
        /// </param>
        /// <param name="checkUsersOnly">
        ///     if set to <c>true</c> [check users only].
        /// </param>
        /// <param name="isImport">
        ///     if set to <c>true</c> [is import].
        /// </param>
        public static void TryRunFinalizeScriptExchange(Configuration configuration, bool checkUsersOnly, bool isImport = true)
        {
            if ((configuration != null) && configuration.IsExchangeWsImport())
            {
                MigrationPowershellUtil.TryRunFinalizeScript(configuration, checkUsersOnly, configuration.ExchangeWsCreateUsers, isImport);
            }
        }

        /// <summary>
        ///     Tries to run the finalize script and ensures the checkusersOnly or createUser are true and the script exists.
        /// </summary>
        /// <param name="configuration">
        ///     The configuration.
        /// </param>
        /// <param name="checkUsersOnly">
        ///     if set to <c>true</c> [check users only].
        /// </param>
        /// <param name="createUser">
        ///     if set to <c>true</c> [create user].
        /// </param>
        /// <param name="isImport">
        ///     if set to <c>true</c> [is import].
        /// </param>
        public static void TryRunFinalizeScript(Configuration configuration, bool checkUsersOnly, bool createUser, bool isImport = true)
        {
            // Only the script is conditional; the executor for the domain is disposed either way.
            if (checkUsersOnly || createUser)
            {
                var script = configuration.IsExchangeOnline(isImport) ? AppDomainConstants.FinalizeScriptExchangeOnline : AppDomainConstants.FinalizeScript;
                MigrationPowershellUtil.ExecutePowerShellPipeline(
                    new ExecutePowershellParameters
                    {
                        Configuration = configuration,
                        CheckUsersOnly = checkUsersOnly,
                        Script = script,
                        ReplacementVars = PsReplacementVariables.GetReplacementVariables(configuration, null, isImport),
                        Step = AppDomainConstants.FinalizeScriptStep,
                        UseLegacyExecution = true
                    },
                    isImport);
            }

            // Releases the single-session executor that the init and per-user scripts shared for
            // this domain.
            PowerShellExecutorFactory.DisposeSingleExecutor(isImport ? configuration.ImportDomain : configuration.ExportDomain);
        }

        /// <summary>
        ///     Executes the power shell pipeline.
        /// </summary>
        /// <param name="parameters">
        ///     The parameters.
        /// </param>
        /// <param name="isImport">if it is import powershell pipeline or not</param>
        /// <param name="isMultiPsSession">if multiple powershell sessions are used</param>
        /// <param name="failMigrationOnException">If powershell -configures a fail run migration on powershell exception</param>
        /// <returns>
        ///     Returns true if the script succeeded or false if the script failed.
        /// </returns>
        public static PowershellExecuteResult ExecutePowerShellPipeline(ExecutePowershellParameters parameters, bool isImport = true, bool isMultiPsSession = false, bool failMigrationOnException = true)
        {
            // An empty script is logged and counted as success, and the lock is not taken.
            if (string.IsNullOrEmpty(parameters.Script))
            {
                Logger.Info(AppDomainConstants.NoScript);
                return new PowershellExecuteResult(true);
            }

            // Every run takes this lock, so a long script blocks every other script and every user
            // in the process.
            lock (MigrationPowershellUtil.SyncObject)
            {
                return _ExecutePowerShellPipeline(parameters, isImport, isMultiPsSession, failMigrationOnException);
            }
        }

        #endregion

        #region Methods

        private static PowershellExecuteResult _ExecutePowerShellPipeline(ExecutePowershellParameters parameters, bool isImport, bool isMultiPsSession, bool failMigrationOnException)
        {
            UserStatistics statistics = null;
            try
            {
                // Statistics exist only for runs tied to a user; session-wide runs have none to
                // update.
                if ((parameters.MigrationItem != null) && (parameters.Configuration != null))
                {
                    statistics = StatisticsManager.GetUserStatistics(parameters.Configuration, parameters.MigrationItem.ImportName);
                }

                var exchangeAssemblyLoaded = AssemblyLoader.LoadAssembly(AppDomainConstants.ManagedExchangeDllName);

                if (!exchangeAssemblyLoaded)
                {
                    // Without the Exchange managed assembly no script can run; throwing routes
                    // this through the same error handling as a script failure.
                    throw new Exception(AppDomainConstants.AssemblyLoadException);
                }

                string results = null;

                // The validate-SSL variable is added only if absent, so a value set by the caller
                // wins. It defaults to true when there is no configuration.
                if (!parameters.ReplacementVars.Any(v => v.Name == AppDomainConstants.ValidateSslCertificatePsName))
                {
                    var validateSSLCertificates = true;
                    if (parameters.Configuration != null)
                    {
                        validateSSLCertificates = parameters.Configuration.ValidateSSLCertificates;
                    }

                    parameters.ReplacementVars.Add(
                        new NameValueStringPair
                        {
                            Name = AppDomainConstants.ValidateSslCertificatePsName,
                            Value = validateSSLCertificates.ToString()
                        });
                }

                if (parameters.IsInitOrTeardownSessionCall)
                {
                    var initializers = GetAllPowerShellExecutors(parameters, isImport, isMultiPsSession);

                    var sb = new StringBuilder();
                    foreach (var init in initializers)
                    {
                        // The execution policy is set on every executor before each run, so local
                        // scripts are allowed to run in that runspace.
                        init.PipelineInvoke(AppDomainConstants.SetExecutionPolicyRemoteSigned); //Allow scripts

                        // The output of all executors is joined line by line into one result
                        // string.
                        var result = parameters.UseLegacyExecution ? init.PipelineInvokeLegacy(parameters.Script, parameters.ReplacementVars) : init.PipelineInvokeParameterized(parameters.Script, parameters.ReplacementVars);

                        sb.AppendLine(result);

                        // With no configuration the executor is a new one created just for this
                        // call, not a shared one, so it is disposed here.
                        if (parameters.Configuration == null)
                        {
                            init.Dispose();
                        }
                    }

                    results = sb.ToString();
                }
                else
                {
                    // Per-user calls use one executor of the domain, picked by import or export
                    // and by single or multi session.
                    var executer = GetSinglePowerShellExecuter(parameters, isImport, isMultiPsSession);

                    executer.PipelineInvoke(AppDomainConstants.SetExecutionPolicyRemoteSigned); //Allow scripts

                    results = parameters.UseLegacyExecution ? executer.PipelineInvokeLegacy(parameters.Script, parameters.ReplacementVars) : executer.PipelineInvokeParameterized(parameters.Script, parameters.ReplacementVars);

                    if (parameters.Configuration == null)
                    {
                        executer.Dispose();
                    }
                }

                Logger.Info(AppDomainConstants.ScriptResults, parameters.MigrationItem == null ? AppDomainConstants.NoUser : parameters.MigrationItem.ImportName, parameters.Step, results);

                // Only check-only runs report a per-step Complete; real migration steps leave the
                // status to the caller.
                if (parameters.CheckUsersOnly && statistics != null)
                {
                    statistics.UpdateStatus(
                        string.Format(AppDomainConstants.PsStepExecutedSuccessfully, parameters.Step),
                        MigrationState.Success);
                }

                return new PowershellExecuteResult(true, null, results);
            }
            catch (Exception e)
            {
                var errorMessage = AppDomainConstants.DomainPowerShellExceptions;
                var userName = parameters.MigrationItem == null ? AppDomainConstants.NoUser : parameters.MigrationItem.ImportName;
                // When false, the exception is only logged as a warning and the user's status is
                // left unchanged, e.g. for delegate scripts.
                if (failMigrationOnException)
                {
                    statistics?.UpdateStatus(
                        string.Format(AppDomainConstants.PsStep, parameters.Step, e.Message),
                        MigrationState.Failed);
                    Logger.Error(e, string.Format(errorMessage, userName, parameters.Step, e.Message));
                }
                else
                {
                    Logger.Warn(e, string.Format(errorMessage, userName, parameters.Step, e.Message));
                }

                if (parameters.ThrowException)
                {
                    throw;
                }

                // The exception message is returned so callers can show it as the user's status.
                return new PowershellExecuteResult(false, e.Message);
            }
        }

        /// <summary>
        /// With no configuration, one new executor is returned, and the caller disposes it.
        /// </summary>
        private static IEnumerable<PowerShellExecuter> GetAllPowerShellExecutors(ExecutePowershellParameters parameters, bool isImport, bool isMultiPSSession)
        {
            if (parameters.Configuration != null)
            {
                string domain = isImport ? parameters.Configuration.ImportDomain : parameters.Configuration.ExportDomain;
                if (isMultiPSSession)
                {
                    return PowerShellExecutorFactory.GetAllMultiExecutors(domain);
                }

                return PowerShellExecutorFactory.GetAllSingleExecutors(domain);
            }

            // A new executor with no domain, used only when the configuration is null.
            return new List<PowerShellExecuter>() { new PowerShellExecuter() };
        }

        private static PowerShellExecuter GetSinglePowerShellExecuter(ExecutePowershellParameters parameters, bool isImport, bool isMultiPSSession)
        {
            if (parameters.Configuration != null)
            {
                string domain = isImport ? parameters.Configuration.ImportDomain : parameters.Configuration.ExportDomain;
                if (isMultiPSSession)
                {
                    return PowerShellExecutorFactory.GetMultiExecutor(domain);
                }

                return PowerShellExecutorFactory.GetSingleExecutor(domain);
            }

            return new PowerShellExecuter();
        }

        /// <summary>
        ///     Try to run the "GetMailDelegates script"
        /// </summary>
        /// <param name="configuration">
        ///     The configuration.
        /// </param>
        /// <param name="item">
        ///     The item.
        /// </param>
        /// <returns>
        ///     True if the script ran without issue, otherwise false.
        /// </returns>
        public static PowershellExecuteResult TryRunGetMailDelegatesScript(Configuration configuration, UserConfiguration item)
        {
            // Runs against the export side (isImport false), and a failure does not fail the
            // user's migration.
            const bool UseLegacyExecution = true;
            var result = MigrationPowershellUtil.ExecutePowerShellPipeline(
                new ExecutePowershellParameters
                {
                    Configuration = configuration,
                    MigrationItem = item,
                    CheckUsersOnly = false,
                    ReplacementVars = PsReplacementVariables.GetReplacementVariables(configuration, item, false),
                    Script = PowerShellScriptHelper.GetScript(AppDomainExchangeWsConstants.GetMailDelegatesCommand),
                    Step = AppDomainExchangeWsConstants.GetDelegatesStep,
                    UseLegacyExecution = UseLegacyExecution
                },
                false,
                false,
                false);
            return result;
        }

        /// <summary>
        ///     Tries to run the mail delegates script.
        /// </summary>
        /// <param name="configuration">
        ///     The configuration.
        /// </param>
        /// <param name="item">
        ///     The item.
        /// </param>
        /// <param name="delegateUser">The delegate user.</param>
        /// <param name="delegateType">The delegate type.</param>
        /// <returns>
        ///     True if the script ran without issue, otherwise false.
        /// </returns>
        public static PowershellExecuteResult TryRunSetMailDelegatesScript(Configuration configuration, UserConfiguration item, string delegateUser, string delegateType)
        {
            // The delegate user and type are added to the per-user variables so the script can
            // read them by name.
            var replacementVariables = PsReplacementVariables.GetReplacementVariables(configuration, item, true);
            replacementVariables.Add(
                new NameValueStringPair
                {
                    Name = AppDomainExchangeWsConstants.DelegateUserPsName,
                    Value = delegateUser
                });

            replacementVariables.Add(
                new NameValueStringPair
                {
                    Name = AppDomainExchangeWsConstants.DelegateTypePsName,
                    Value = delegateType
                });

            const bool UseLegacyExecution = true;
            // Runs against the import side, and a failure does not fail the migration.
            var result = MigrationPowershellUtil.ExecutePowerShellPipeline(
                new ExecutePowershellParameters
                {
                    Configuration = configuration,
                    MigrationItem = item,
                    CheckUsersOnly = false,
                    ReplacementVars = replacementVariables,
                    Script = PowerShellScriptHelper.GetScript(AppDomainExchangeWsConstants.SetMailDelegatesCommand),
                    Step = AppDomainExchangeWsConstants.SetDelegatesStep,
                    UseLegacyExecution = UseLegacyExecution
                },
                true,
                false,
                false);

            return result;
        }

        #endregion
    }

    #endregion
}
