/*
 * Runs one named PowerShell function in a new in-process PowerShell instance. The context's
 * scripts are read, as inline text or as embedded resources of a given assembly, and invoked
 * first; then the command list is cleared and the function is invoked with the context's
 * parameters. Warning, debug, verbose and progress records from that call go to the trace log, and
 * the returned objects and error texts come back in a PowerShellFunctionResult. A static lock lets
 * callers run one execution at a time across the process, and a failure either returns Success
 * false or is rethrown, as the context's ThrowExceptions decides.
 */
using System;
using mireza.Common;
using System.Management.Automation;
using System.Reflection;
using System.Text;
using System.Linq;
using NLog;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;
using Newtonsoft.Json;
using mireza.Migration.PowerShell.Scripts;

namespace mireza.Migration.PowerShell
{
    public class PowerShellFunctionExecutor : IPowerShellFunctionExecutor
    {
        #region Variables

        private static readonly Logger Logger = LogManager.GetLogger(nameof(PowerShellFunctionExecutor));
        /// <summary>
        /// Static, so every executor instance shares this lock: with useLocking on, only one
        /// execution runs at a time in the process.
        /// </summary>
        private static readonly object lockObject = new object();

        #endregion

        #region Public methods

        /// <summary>
        /// Execute PowerShell function - with lock by default
        /// </summary>
        public PowerShellFunctionResult Execute(PowerShellFunctionContext context, bool useLocking = true)
        {
            // The embedded scripts named by PowerShellFunctions.Scripts are looked up in this
            // assembly, so it is the default resource source.
            return Execute(context, Assembly.GetExecutingAssembly(), useLocking);
        }

        /// <summary>
        /// Execute PowerShell function
        /// </summary>
        public PowerShellFunctionResult Execute(PowerShellFunctionContext context, Assembly embeddedScriptSource, bool useLocking = true)
        {
            // A null assembly also falls back to this assembly, so both overloads read the same
            // resources unless a caller passes another one.
            if (embeddedScriptSource is null)
            {
                embeddedScriptSource = Assembly.GetExecutingAssembly();
            }

            // With no function name nothing runs, not even the load scripts, and the result is a
            // success with no objects and no errors. The context itself must be non-null.
            if (string.IsNullOrEmpty(context.Function))
            {
                return new PowerShellFunctionResult { Success = true };
            }

            if (useLocking)
            {
                lock (lockObject)
                {
                    return ExecuteInternal(context, embeddedScriptSource);
                }
            }
            else
            {
                return ExecuteInternal(context, embeddedScriptSource);
            }

        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Success in the result only says that no exception escaped. PowerShell errors that did
        /// not throw go into Errors, so callers must check both.
        /// </summary>
        private PowerShellFunctionResult ExecuteInternal(PowerShellFunctionContext context, Assembly scriptSource)
        {
            try
            {
                using (var powerShell = System.Management.Automation.PowerShell.Create())
                {
                    if (context.SetExecutionPolicyUnrestricted)
                    {
                        Logger.Debug("Set-ExecutionPolicy unrestricted");
                        powerShell.AddScript(PowerShellConstants.SetExecutionPolicy);
                    }

                    // Load Script file
                    foreach (var item in context.LoadScripts)
                    {
                        Logger.Debug("Load Script file: " + item.Type.ToString());

                        var scriptString = ReadScriptFromResources(item, scriptSource);
                        // A script whose text comes back null or empty is skipped with a warning.
                        // A missing embedded resource throws instead and ends in the catch below.
                        if (string.IsNullOrEmpty(scriptString))
                        {
                            Logger.Warn("Failed to get script file");
                            continue;
                        }
                        if (context.Debug)
                        {
                            // Each preference prefix goes in front of the text so far, so with
                            // both flags set the script starts with the verbose setting, then the
                            // debug setting, then the original code.
                            scriptString = "$DebugPreference=\"Continue\"; " + scriptString;
                        }
                        if (context.Verbose)
                        {
                            scriptString = "$VerbosePreference=\"Continue\"; " + scriptString;
                        }

                        powerShell.AddScript(scriptString);
                    }
                    // The load scripts run in the same instance before the function call, so what
                    // they set up stays in that session. This Invoke is skipped when nothing was
                    // added, for example when the policy flag is off and every script came back
                    // empty.
                    if (powerShell.Commands.Commands.Count > 0)
                        powerShell.Invoke();

					// Create the command for calling the method
					powerShell.Commands.Clear();
                    // The command list was cleared just above, so the second Invoke runs only the
                    // function and does not rerun the load scripts.
                    var strBuilder = new StringBuilder();
                    strBuilder.AppendLine("Call method: " + context.Function);
                    powerShell.AddCommand(context.Function);

                    // Add Parameters
                    foreach (var item in context.Parameters)
                    {
                        // masking sensitive
                        var value = (item.Key.ToLowerInvariant().Contains("password") || item.Key.ToLowerInvariant().Contains("token") || item.Key.ToLowerInvariant().Contains("secret")) ? "*******" : item.Value;
                        // Only the logged text is masked: AdminPassword is written as *******
                        // while AddParameter below still gets the real value.
                        strBuilder.AppendLine($"{item.Key}: {value}");
                        powerShell.AddParameter(item.Key, item.Value);
                    }

                    Logger.Trace(strBuilder.ToString());

                    // Handle parent script writing output
                    powerShell.Streams.Warning.DataAdded += (object sender, DataAddedEventArgs e) => WriteOutput<WarningRecord>(sender, e);
                    // These handlers are attached after the load-script Invoke, so only records
                    // raised by the function call reach the trace log.
                    powerShell.Streams.Debug.DataAdded += (object sender, DataAddedEventArgs e) => WriteOutput<DebugRecord>(sender, e);
                    powerShell.Streams.Verbose.DataAdded += (object sender, DataAddedEventArgs e) => WriteOutput<VerboseRecord>(sender, e);
                    powerShell.Streams.Progress.DataAdded += (object sender, DataAddedEventArgs e) =>
                    {
                        Logger.Trace("Progress: {0}", ((PSDataCollection<ProgressRecord>)sender)[e.Index]?.Activity);
                    };

                    // Call method
                    var result = powerShell.Invoke();
                    // Error records are turned into their text, and ReadAll removes them from the
                    // error collection as it reads them.
                    var errors = powerShell.Streams.Error.ReadAll()?.Select(e => e.ToString()).ToArray();

                    Logger.Trace("Result for {0}: {1}", context.Function, JsonConvert.SerializeObject(new
                    {
                        Invoke = result?.Count,
                        Errors = errors
                    }, Formatting.Indented));

                    return new PowerShellFunctionResult()
                    {
                        Success = true,
                        Result = result,
                        Errors = errors
                    };
                }
            }
            catch (Exception exc)
            {
                Logger.Error(exc, "Error in {0} for {1}: {2}", context.Step, context.Function, exc.Message);
                // With ThrowExceptions set, the bare throw passes the original exception up with
                // its stack trace after it is logged. Otherwise the exception message becomes the
                // single entry in Errors.
                if (context.ThrowExceptions)
                {
                    throw;
                }
                return new PowerShellFunctionResult()
                {
                    Success = false,
                    Errors = new[] { exc.Message }
                };
            }
        }

        /// <summary>
        /// Output PowerShell generated messages in log instead of PowerShell host console
        /// </summary>
        private void WriteOutput<T>(object sender, DataAddedEventArgs e) where T : InformationalRecord
        {
            // sender is the stream collection that raised DataAdded, and e.Index points at the new
            // record. T must match that stream's record type or the cast fails.
            Logger.Trace("[{0}]: {1}", typeof(T).Name, ((PSDataCollection<T>)sender)[e.Index]?.Message);
        }

        /// <summary>
        /// Read embedded PowerShell script
        /// </summary>
        private string ReadScriptFromResources(ScriptReference scriptReference, Assembly scriptSource)
        {
            // An inline reference is returned as it is, so for ScriptType.Script the Script
            // property holds the code itself, not a resource name.
            if (scriptReference.Type == ScriptType.Script)
            {
                return scriptReference.Script;
            }

            if (string.IsNullOrWhiteSpace(scriptReference.Script))
            {
                // An embedded reference with a blank name gives an empty string, which
                // ExecuteInternal skips with a warning.
                return string.Empty; // Load empty script
            }

            Logger.Trace("Read script function: {0} {1}", scriptReference.Script, scriptSource.FullName);

            using (var stream = scriptSource.GetManifestResourceStream(scriptReference.Script))
            {
                if (stream == null)
                {
                    // A name that matches no manifest resource throws. Inside ExecuteInternal this
                    // is caught and then rethrown or returned as a failure, as ThrowExceptions
                    // decides.
                    throw new PowerShellFunctionException("Unable to locate script function: " + scriptReference.Script);
                }

                using (var reader = new System.IO.StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        #endregion
    }
}
