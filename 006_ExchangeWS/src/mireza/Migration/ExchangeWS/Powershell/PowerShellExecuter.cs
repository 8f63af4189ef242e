/*
 * Runs PowerShell scripts in a local runspace and returns their output, which is usually
 * serialized to JSON text. The runspace is created on first use and shared by every call on this
 * instance. A RunspaceInvoke helper is layered on the same runspace, so anything it sets in the
 * session is visible to later scripts. There are three pipeline paths. The parameterized path
 * wraps the script in a function with a generated param block and attaches named parameters. The
 * legacy path substitutes values into the script text. The plain path runs the script as given.
 * Each instance has one fixed GUID, supplied as $Uuid or swapped in for the token "$_uuid".
 * Dispose closes the runspace, and the next call builds a new one.
 */
using mireza.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text;
using System.Text.RegularExpressions;

namespace mireza.Migration.ExchangeWS.Powershell
{
    /// <summary>
    /// Each instance owns at most one runspace at a time. A runspace runs one pipeline at a time,
    /// so callers spread work across several instances; the factory in this program hands them out
    /// round-robin.
    /// </summary>
    public class PowerShellExecuter
    {
        /// <summary>
        /// The runspace being executed
        /// </summary>
        private Runspace _runspace;

        /// <summary>
        /// Runspace in the remote server if being executed
        /// </summary>
        private RunspaceInvoke _runspaceInvoke;

        /// <summary>
        /// One per executer to simplify getting PSComputer info
        /// </summary>
        private readonly string _uuid = Guid.NewGuid().ToString();

        /// <summary>
        /// No runspace is created here. Construction stays cheap because the runspace is only
        /// opened by the first call that needs it.
        /// </summary>
        public PowerShellExecuter(
            )
        {
        }

        /// <summary>
        /// One logger is shared by all instances. Script and parameter traces go to its Trace level
        /// only when the caller passes traceScript.
        /// </summary>
        private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger("PshExecuter");

        /// <summary>
        /// Replaces _runspace without closing any earlier one, so it is only reached through
        /// CreateRunspaceIfNull when the field is null.
        /// </summary>
        private void CreateLocalRunspace()
        {
            _runspace = RunspaceFactory.CreateRunspace();
            // Opened synchronously so that CreatePipeline can be called right after.
            _runspace.Open();
        }

        private void CreateRunspaceInvoke()
        {
            CreateRunspaceIfNull();
            // The helper wraps the same runspace the pipelines use, so variables such as a
            // $credential built here stay in that session for later scripts on this instance.
            _runspaceInvoke = new RunspaceInvoke(_runspace);
        }

        private void CreateRunspaceIfNull()
        {
            if (_runspace == null)
            {
                CreateLocalRunspace();
            }
        }

        /// <summary>
        /// Use Powershell to evaluate and execute a script containingmultiple statements.
        /// </summary>
        /// <remarks>
        /// Useful when the script needs to be evaluated without generating output such as:
        ///
        ///    $credential = New-Object System.Management.Automation.PSCredential($userName,$s)
        /// </remarks>
        /// <param name="script"></param>
        /// <returns></returns>
        public ICollection<PSObject> RunspaceInvoke(string script, out IList errors)
        {
            return RunspaceInvoke(script, null, out errors);
        }

        /// <summary>
        /// The public overload passes null input. Non-terminating errors come back in the errors
        /// list rather than being thrown.
        /// </summary>
        private ICollection<PSObject> RunspaceInvoke(string script, IEnumerable input, out IList errors)
        {
            if (_runspaceInvoke == null)
            {
                CreateRunspaceInvoke();
            }

            // The helper is created lazily. After Dispose it is null again, so the next call
            // rebuilds both the runspace and the helper.
            return _runspaceInvoke.Invoke(script, input, out errors);
        }

        /// <summary>
        /// Each result object's string form becomes one line of the returned text. If the pipeline
        /// returns no objects, the result is an empty string.
        /// </summary>
        public string PipelineInvokeParameterized(string script, List<NameValueStringPair> replacementVariables, bool traceScript = false)
        {
            var result = PipelineInvokeParameterizedScript(script, replacementVariables, traceScript);

            StringBuilder returnValue = new StringBuilder();

            foreach (var item in result)
            {
                returnValue.Append(item);
                returnValue.AppendLine();
            }

            return returnValue.ToString();
        }

        /// <summary>
        /// replacementVariables must not be null, because it is enumerated without a check. Each
        /// name kept by FixParameterName is declared in the wrapper's param block and also added to
        /// the command as a named parameter carrying its string value. For example, Name "Identity"
        /// with Value "bob" adds "$Identity," to the declaration and a parameter Identity = "bob".
        /// </summary>
        public ICollection<PSObject> PipelineInvokeParameterizedScript(
            string script,
            List<NameValueStringPair> replacementVariables,
            bool traceScript = false)
        {
            return PreparingPipeline(
                script,
                (scriptVariablesDeclaration, scriptTrace, commandParameterCollection) =>
                {
                    foreach (var replaceRule in replacementVariables)
                    {
                        // A name rejected by FixParameterName comes back empty, and that rule is
                        // dropped completely: it is neither declared nor added as a parameter.
                        var paramaterName = FixParameterName(replaceRule.Name);
                        if (!string.IsNullOrEmpty(paramaterName))
                        {
                            // Every declaration ends with a comma. PreparingPipeline trims the
                            // last comma before closing the param block.
                            scriptVariablesDeclaration.AppendFormat(@"${0},", paramaterName);

                            var pshParameter = new CommandParameter(
                            paramaterName,
                            replaceRule.Value);

                            commandParameterCollection.Add(pshParameter);

                            if (traceScript)
                            {
                                // The values of parameters named exactly "Credential" or
                                // "OAuthCredential" are written as empty in the trace, so they do
                                // not reach the log.
                                string displayValue = paramaterName == "Credential" || paramaterName == "OAuthCredential"
                                    ? string.Empty : replaceRule.Value;

                                scriptTrace.AppendLine("# replacing parameter [" + paramaterName + "] with value [" + displayValue + "]");
                            }
                        }
                    }
                },
                traceScript);
        }

        /// <summary>
        /// Binds a single object of any type. parameterName is used exactly as given, with no
        /// FixParameterName filtering, and no trace line is added for it.
        /// </summary>
        public ICollection<PSObject> PipelineInvokeWithCustomObjectScript(
            string script,
            string parameterName,
            object parameterValue,
            bool traceScript = false)
        {
            return PreparingPipeline(
                script,
                (scriptHeader, scriptTrace, commandParameterCollection) =>
                {
                    scriptHeader.Append("$" + parameterName + ",");
                    CommandParameter pshParameter = new CommandParameter(
                    parameterName,
                    parameterValue);
                    commandParameterCollection.Add(pshParameter);
                },
                traceScript);
        }

        /// <summary>
        /// The steps run in a fixed order: ensure the runspace, start the declaration, let the
        /// caller's callback add names and parameters, log the trace, wrap the script, attach the
        /// parameters, append ConvertTo-Json, then invoke. The callback must run before wrapping
        /// because the wrapper text is built from the declaration it fills.
        /// </summary>
        private ICollection<PSObject> PreparingPipeline(
            string script,
            Action<StringBuilder, StringBuilder, CommandParameterCollection> parameterHandlerAction,
            bool traceScript)
        {
            CreateRunspaceIfNull();
            Pipeline pipeline = _runspace.CreatePipeline();

            CommandParameterCollection parameterCollection = new CommandParameterCollection();

            // $Uuid is always the first declared name, and it always carries this instance's GUID.
            StringBuilder scriptVariablesDeclaration = new StringBuilder(@"param($Uuid,");
            parameterCollection.Add("Uuid", _uuid);

            StringBuilder scriptTrace = new StringBuilder();

            // Defer command specific parameters
            // until execution
            parameterHandlerAction(scriptVariablesDeclaration, scriptTrace, parameterCollection);

            // The raw script is logged before it is wrapped, so the trace shows what the caller
            // wrote.
            if (traceScript)
            {
                _logger.Trace("------------");
                _logger.Trace("Parameters ");
                _logger.Trace(scriptTrace.ToString());
                _logger.Trace(script);
                _logger.Trace("------------");
            }

            // The doubled braces are format escapes for literal braces. For example, a declaration
            // "param($Uuid,$Identity," and the script "Get-Mailbox $Identity" become "Function
            // ScriptBlockWrapper {param($Uuid,$Identity)" plus a newline plus "Get-Mailbox
            // $Identity};ScriptBlockWrapper".
            script = string.Format(@"Function ScriptBlockWrapper {{{0}{1}}};ScriptBlockWrapper",
                scriptVariablesDeclaration.ToString().TrimEnd(',') + ")" + Environment.NewLine,
                script);

            // With useLocalScope false, the script runs in the session's current scope. The
            // ScriptBlockWrapper function therefore stays defined in the runspace and is redefined
            // on every call.
            Command pshCommand = new Command(
                script,
                isScript: true,
                useLocalScope: false);

            foreach (CommandParameter item in parameterCollection)
            {
                pshCommand.Parameters.Add(item);
            }

            pipeline.Commands.Add(pshCommand);

            // ConvertTo-Json is added last, with its default depth and without -Compress, unlike
            // PipelineInvoke.
            pipeline.Commands.Add("ConvertTo-Json");

            try
            {
                // A pipeline can be invoked only once, which is why every call creates a new one.
                return pipeline.Invoke();
            }
            catch (Exception ex)
            {
                // Errors the script wrote before failing are drained and logged together with the
                // exception. The bare throw then rethrows the original exception with its stack
                // trace. Nothing is logged here if the error stream is empty.
                if (pipeline.Error.Count > 0)
                {
                    StringBuilder errorOutput = new StringBuilder();
                    while (!pipeline.Error.EndOfPipeline)
                    {
                        errorOutput.AppendLine(pipeline.Error.Read().ToString());
                    }

                    _logger.Error(ex, errorOutput.ToString());
                }
                throw;
            }
        }

        /// <summary>
        /// Working PSH pipeline. Used for legacy API support.
        /// </summary>
        /// <param name="script"></param>
        /// <param name="replacementVariables"></param>
        /// <returns></returns>
        public string PipelineInvokeLegacy(string script, List<NameValueStringPair> replacementVariables)
        {
            // Values are spliced into the script text rather than attached as parameters. A null
            // replacementVariables list is allowed and simply skips substitution.
            CreateRunspaceIfNull();

            // The script is logged before substitution, so the log shows the placeholder names
            // rather than the values.
            _logger.Debug("{@script}", script);

            StringBuilder scriptTrace = new StringBuilder();
            if (replacementVariables != null)
            {
                foreach (var rule in replacementVariables)
                {
                    // Rules run in list order, so text inserted by an earlier rule can be matched
                    // by a later one. The presence check uses the raw name, while the replacement
                    // searches for StringUtil.EscapePs of the name and inserts StringUtil.EscapePs
                    // of the value.
                    if (!string.IsNullOrEmpty(rule.Name) && rule.Value != null && script.Contains(rule.Name))
                    {
                        var replacedValue = rule.Name == "Credential" || rule.Name == "OAuthCredential" ? string.Empty : rule.Value;

                        scriptTrace.AppendLine("# replacing value [" + rule.Name + "] with value [" + replacedValue + "]");
                        script = script.Replace(
                            StringUtil.EscapePs(rule.Name),
                            StringUtil.EscapePs(rule.Value));
                    }
                }
            }

            // This runs after the rules, so the literal token "$_uuid" anywhere in the final text
            // becomes the bare GUID text, without quotes.
            script = script.Replace("$_uuid", _uuid);

            _logger.Trace("Executing:{0}", scriptTrace.ToString());

            Pipeline pipeLine = _runspace.CreatePipeline();

            pipeLine.Commands.AddScript(script);

            pipeLine.Commands.Add("ConvertTo-Json");

            // After a successful Invoke this is non-null. On failure the catch block rethrows, so
            // the join loop below never sees null.
            ICollection<PSObject> currentResults = null;
            try
            {
                currentResults = pipeLine.Invoke();
            }
            catch (Exception ex)
            {
                if (pipeLine.Error.Count > 0)
                {
                    StringBuilder errorDetails = new StringBuilder();
                    while (!pipeLine.Error.EndOfPipeline)
                    {
                        errorDetails.AppendLine(pipeLine.Error.Read().ToString());
                    }

                    _logger.Error(ex, errorDetails.ToString());
                }
                throw;
            }

            StringBuilder returnValue = new StringBuilder();

            foreach (var item in currentResults)
            {
                returnValue.Append(item);
                returnValue.AppendLine();
            }

            return returnValue.ToString();
        }

        /// <summary>
        /// This path has no parameters, no tracing and no error-stream logging; exceptions from
        /// Invoke reach the caller directly. -Compress makes the JSON a single line, and each
        /// result is trimmed before it is appended.
        /// </summary>
        public string PipelineInvoke(string script)
        {
            CreateRunspaceIfNull();
            Pipeline pipeline = _runspace.CreatePipeline();

            pipeline.Commands.AddScript(script);

            Command outString = new Command("ConvertTo-Json");


            outString.Parameters.Add(new CommandParameter("Compress"));
            pipeline.Commands.Add(outString);

            // The handler is attached to this pipeline only, and it fires on every state change
            // while Invoke runs.
            pipeline.StateChanged += PipelineStateInfo;

            Collection<PSObject> results = pipeline.Invoke();

            StringBuilder returnValue = new StringBuilder();

            foreach (var item in results)
            {
                returnValue.AppendLine(item.ToString().Trim());
            }

            return returnValue.ToString();
        }

        /// <summary>
        /// Writes the new state and the current output count to the console, not to the logger.
        /// </summary>
        private void PipelineStateInfo(object sender, PipelineStateEventArgs e)
        {
            Pipeline p = (Pipeline)sender;

            Console.WriteLine("Pipeline State: {0}", e.PipelineStateInfo.State);
            Console.WriteLine("Output has {0} objects:", p.Output.Count);
        }

        /// <summary>
        /// The instance can be used again after this, because every entry point recreates the
        /// runspace when _runspace is null. The GUID stays the same.
        /// </summary>
        public void Dispose()
        {
            if (_runspace != null)
            {
                _runspace.Close();
                _runspace.Dispose();
            }

            _runspaceInvoke = null;
            _runspace = null;
        }

        /// <summary>
        /// Convert PS parameter name to proper casing
        /// </summary>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        private string FixParameterName(string parameterName)
        {
            // Every listed case returns its input unchanged, and each listed name would also pass
            // the default pattern, so the result matches what the default branch gives. String
            // switch matching is case-sensitive.
            string returnValue = string.Empty;

            switch (parameterName)
            {
                case "Credential":
                    returnValue = "Credential";
                    break;

                case "OAuthCredential":
                    returnValue = "OAuthCredential";
                    break;

                case "delegateSendAs":
                    returnValue = "delegateSendAs";
                    break;

                case "delegateSendOnBehalfOf":
                    returnValue = "delegateSendOnBehalfOf";
                    break;

                case "delegatePermission":
                    returnValue = "delegatePermission";
                    break;

                case "Filter":
                    returnValue = "Filter";
                    break;

                case "Groups":
                    returnValue = "Groups";
                    break;

                case "Identity":
                    returnValue = "Identity";
                    break;

                case "IncludeInheritedAccessRules":
                    returnValue = "IncludeInheritedAccessRules";
                    break;

                case "Members":
                    returnValue = "Members";
                    break;

                case "RetentionHoldEnabled":
                    returnValue = "RetentionHoldEnabled";
                    break;

                case "user":
                    returnValue = "user";
                    break;

                case "automapping":
                    returnValue = "automapping";
                    break;

                case "accessRights":
                    returnValue = "accessRights";
                    break;

                case "users":
                    returnValue = "users";
                    break;

                case "recipient":
                    returnValue = "recipient";
                    break;

                case "dlIdentity":
                    returnValue = "dlIdentity";
                    break;

                case "isGroupSetup":
                    returnValue = "isGroupSetup";
                    break;

                case "isTeamSetup":
                    returnValue = "isTeamSetup";
                    break;

                default:
                    {
                        // Only names made of one or more ASCII letters or underscores pass.
                        // "my_param" is kept, while "Identity2" or "a-b" returns empty and logs a
                        // warning. A null name reaches this branch, and Regex.IsMatch throws
                        // ArgumentNullException for null input.
                        Regex regex = new Regex("^[a-zA-Z_]+$");

                        if (regex.IsMatch(parameterName))
                        {
                            returnValue = parameterName;
                        }
                        else
                        {
                            _logger.Warn("skipping invalid parameter name: " + parameterName);

                            returnValue = string.Empty;
                        }
                    }
                    break;
            }

            return returnValue;
        }
    }
}
