/*
 * Runs a PowerShell function described by a PowerShellFunctionContext in a fresh PowerShell
 * instance and reports the outcome as a PowerShellFunctionResult. Execute picks the assembly for
 * embedded scripts and can serialize calls through one lock shared by every executor.
 * ExecuteHelper first runs the execution-policy change and all load scripts in one invocation,
 * then clears the commands and invokes the named function with its parameters on the same
 * instance. GetScriptForExecution turns each ScriptReference into text, and PowerShellScriptHelper
 * reads embedded scripts by bare file name for other callers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Text;
using NLog;
using mireza.Migration.PowerShell.Scripts;
using System.Reflection;
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;

namespace mireza.Migration.PowerShell
{
    /// <summary>
    /// LoadScripts has no default and must be set before execution. A null list fails inside
    /// ExecuteHelper and is handled like any other exception there. Parameters starts as an empty
    /// dictionary, so a context without parameters calls the function bare.
    /// </summary>
    public class PowerShellFunctionContext
    {
        public IList<ScriptReference> LoadScripts { get; set; }
        public string Function { get; set; }
        public IDictionary<string, object> Parameters { get; set; } = new Dictionary<string, object>();
        /// <summary>
        /// A Friendly Name of the Script.
        /// </summary>
        public string Step { get; set; }
        /// <summary>
        /// When true, exceptions caught in ExecuteHelper are logged and rethrown; when false, they
        /// are logged and returned as a failed result.
        /// </summary>
        public bool ThrowExceptions { get; set; }
        /// <summary>
        /// Adds a process-scoped execution-policy command ahead of the load scripts in the first
        /// invocation.
        /// </summary>
        public bool SetExecutionPolicyUnrestricted { get; set; }
    }
    /// <summary>
    /// Thrown by GetScriptForExecution when an embedded script resource cannot be found.
    /// </summary>
    public class PowerShellFunctionException : Exception
    {
        public PowerShellFunctionException()
        {
        }
        public PowerShellFunctionException(string message)
            :base(message)
        {
        }
    }
    public class PowerShellFunctionExecutor : IPowerShellFunctionExecutor
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so every executor instance and every thread shares it, and a locked call blocks
        /// all other locked calls until its PowerShell run ends.
        /// </summary>
        private static readonly object _lock = new { };

        public PowerShellFunctionResult Execute(PowerShellFunctionContext context, bool useLocking = true)
        {
            return Execute(context, Assembly.GetExecutingAssembly(), useLocking);
        }

        /// <summary>
        /// A null assembly falls back to the executing assembly, as in the one-argument overload.
        /// An empty or null Function returns success without running anything, even if LoadScripts
        /// is set. A null context throws here, outside ExecuteHelper's try, whatever
        /// ThrowExceptions says.
        /// </summary>
        public PowerShellFunctionResult Execute(PowerShellFunctionContext context, Assembly embeddedScriptSource, bool useLocking = true)
        {
            if (embeddedScriptSource == null)
                embeddedScriptSource = Assembly.GetExecutingAssembly();
            if (string.IsNullOrEmpty(context.Function))
                return new PowerShellFunctionResult {Success = true};

            PowerShellFunctionResult result;
            if (useLocking)
            {
                lock (_lock)
                {
                    result = ExecuteHelper(context, embeddedScriptSource);
                }
            }
            else
            {
                // Unlocked calls never take _lock, so they can run at the same time as any other
                // call, locked or not.
                result = ExecuteHelper(context, embeddedScriptSource);
            }
            return result;
        }

        private PowerShellFunctionResult ExecuteHelper(PowerShellFunctionContext context, Assembly embeddedScriptSource)
        {
            try
            {
                // A new instance is created for each call and disposed at the end, so nothing
                // loaded carries over between executions. The load phase and the function call
                // must therefore both happen inside this block.
                using (var ps = System.Management.Automation.PowerShell.Create())
                {
                    if (context.SetExecutionPolicyUnrestricted)
                    {
                        _logger.Debug("Bypassing Execution Policy");
                        ps.AddScript("Set-ExecutionPolicy -Scope Process Unrestricted");
                    }

                    foreach (var lScript in context.LoadScripts)
                    {
                        var psScript = GetScriptForExecution(lScript, embeddedScriptSource);
                        // Empty text, including the result of a blank resource name, is skipped
                        // with a warning instead of failing the run.
                        if (string.IsNullOrEmpty(psScript))
                        {
                            _logger.Warn("One of the libraries Scripts was empty!");
                            continue;
                        }
                        ps.AddScript(psScript);
                    }

                    // Invoke is skipped when no command was added, for example with no policy
                    // change and only empty scripts.
                    if (ps.Commands.Commands.Count > 0)
                        ps.Invoke();
                    // Only the command list is cleared, so the functions the load scripts defined
                    // are still found by the AddCommand below.
                    ps.Commands.Clear();

                    var bodySB = new StringBuilder();
                    bodySB.AppendLine("Function: " + context.Function);

                    ps.AddCommand(context.Function);

                    foreach (var p in context.Parameters)
                    {
                        // Keys containing "password" in any letter case, such as "adminPassword",
                        // are logged as a placeholder. The real value is still passed to
                        // AddParameter.
                        var value = p.Key.ToLowerInvariant().Contains("password") ? "[password removed]" : p.Value;
                        bodySB.AppendLine($"-{p.Key}  {value}");
                        ps.AddParameter(p.Key, p.Value);
                    }

                    _logger.Trace(bodySB.ToString());
                    var results = ps.Invoke();
                    // Non-terminating errors are copied into Errors as strings while Success stays
                    // true, so callers must check Errors as well as Success. Terminating errors
                    // throw and go to the catch.
                    var rerrors = ps.Streams.Error.ReadAll();
                    _logger.Trace("Function Result: " + context.Function + " Done.");
                    var result = new PowerShellFunctionResult
                    {
                        Success = true,
                        Result = results,
                        Errors = rerrors?.Select(x => x.ToString()).ToArray()
                    };
                    return result;
                }
            }
            catch (Exception ex)
            {
                // Covers failures from a null LoadScripts, resource lookup and both invocations
                // alike.
                _logger.Error(ex, "Error Running Powershell Step '" + context.Step + "' Function '" + context.Function + "' Exception: " + ex.Message);
                if (context.ThrowExceptions)
                    throw;
                // A failed result keeps the default empty Result collection and carries only the
                // exception message.
                var result = new PowerShellFunctionResult();
                result.Success = false;
                result.Errors = new [] {ex.Message};
                return result;
            }
        }

        /// <summary>
        /// Inline scripts are returned unchanged, even when null or empty. For embedded ones, a
        /// blank name yields an empty string and a name not found in the assembly throws
        /// PowerShellFunctionException.
        /// </summary>
        private string GetScriptForExecution(ScriptReference script, Assembly embeddedScriptSource)
        {
            if (script.Type == ScriptType.Script)
            {
                return script.Script;
            }

            if (string.IsNullOrWhiteSpace(script.Script))
                return string.Empty;

            _logger.Trace("Loaded Assembly Manifest Script '" + script.Script + "' from Assembly " + embeddedScriptSource.FullName);
            using (var stream = embeddedScriptSource.GetManifestResourceStream(script.Script))
            {
                if (stream == null)
                    throw new PowerShellFunctionException("Unable to locate the embedded script file named " + script.Script);
                using (var sr = new StreamReader(stream))
                    return sr.ReadToEnd();
            }
        }
    }
    public class PowerShellFunctionResult
    {
        public bool Success { get; set; }
        /// <summary>
        /// Defaults keep Result and Errors non-null on results that never set them.
        /// </summary>
        public ICollection<PSObject> Result { get; set; } = new Collection<PSObject>();
        public string[] Errors { get; set; } = new string[0];
        /// <summary>
        /// Produces one line per result object. Null items and null BaseObject values are skipped,
        /// module info contributes its Description, and anything else its own ToString. Errors are
        /// not included.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (var item in Result)
            {
                var baseObject = item?.BaseObject;
                if (baseObject == null)
                    continue;
                switch (baseObject)
                {
                    case PSModuleInfo psobject:
                        sb.AppendLine(psobject.Description);
                        break;
                    default:
                        sb.AppendLine(baseObject.ToString());
                        break;
                }
            }

            return sb.ToString();
        }
    }
    public static class PowerShellScriptHelper
    {
        /// <summary>
        /// The name is given without namespace and prefixed here with the Scripts namespace, e.g.
        /// "Common.ps1" becomes "mireza.Migration.PowerShell.Scripts.Common.ps1".
        /// </summary>
        public static string GetScript(string scriptName, Assembly assembly = null)
        {
            if (assembly == null)
                assembly = Assembly.GetExecutingAssembly();
            var scriptResource = typeof(PowerShellFunctions).Namespace + "." + scriptName;

            using (var s = assembly.GetManifestResourceStream(scriptResource))
            {
                // Unlike the executor's lookup, throws a plain Exception, and its message names
                // the bare script name rather than the full resource name.
                if (s == null)
                    throw new Exception("Unable to locate the embedded script file named " + scriptName);
                using (var sr = new StreamReader(s))
                    return sr.ReadToEnd();
            }
        }
    }
}
