/*
 * Wraps one lazily opened PowerShell runspace and runs script text in it synchronously by four
 * routes: a RunspaceInvoke helper, a parameterized route that prepends a generated param block and
 * binds values, a legacy route that splices values into the text, and a plain route. The
 * param-block routes share RunScript, which takes a callback to add declarations, bound parameters
 * and trace text. GetCommandParameterName turns property names into PowerShell variable names for
 * that callback. The param-block and legacy routes pass CommandIdText to the script, and all
 * routes but the helper pipe output through Out-String. Dispose tears the runspace down, and the
 * next call builds a new one.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using NLog;
using System.Text;
using System.Text.RegularExpressions;
using mireza.Common;

namespace mireza.Migration.PowerShell
{

    /// <summary>
    /// Wrapper for PowerShell RunSpace and Pipeline Management
    /// </summary>
    public class PowerShellExecuter
    {
        /// <summary>
        /// One logger named "mireza" is shared by all instances.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger("mireza");

        /// <summary>
        /// A fresh GUID per executor. RunScript binds it to $CommandId, and legacy scripts get it
        /// in place of PowerShellFunctionConstants.Commandid, so a script can tell which executor
        /// ran it.
        /// </summary>
        private readonly string CommandIdText = Guid.NewGuid().ToString();

        /// <summary>
        /// Null until first use and again after Dispose; OpenRunspaceIfClosed creates it on demand.
        /// </summary>
        private Runspace _runspace;

        /// <summary>
        /// Created only on the RunspaceInvoke path and bound to the runspace that existed at that
        /// time.
        /// </summary>
        private RunspaceInvoke scriptInvoker;

        /// <summary>
        /// Converts String Parameter Arguments to PowerShell Script Text
        /// </summary>
        /// <param name="argument"></param>
        /// <returns></returns>
        private string GetCommandParameterName(string argument)
        {
            string sCommandParameter = string.Empty;
            // Maps a property name to the variable declared in the param block. The value is bound
            // as a parameter named after that variable without the '$', so the
            // Engines.eProperties.Sourcepassword name, for instance, reaches the script as
            // $srcCred.
            switch (argument)
            {
                case Engines.eProperties.Computername:
                    sCommandParameter = "$computername";
                    break;
                case Engines.eProperties.Destinationcomputername:
                    sCommandParameter = "$destinationcomputername";
                    break;
                case Engines.eProperties.Uncfilesharepath:
                    sCommandParameter = "$uncfilesharepath";
                    break;
                case Engines.eProperties.Sourcepassword:
                    sCommandParameter = "$srcCred";
                    break;
                case Engines.eProperties.Sourceusername:
                    sCommandParameter = "$sourceusername";
                    break;
                case Engines.eProperties.Destinationpassword:
                    sCommandParameter = "$destCred";
                    break;
                case Engines.eProperties.Destinationusername:
                    sCommandParameter = "$destinationusername";
                    break;
                case Engines.eProperties.AutoMove:
                    sCommandParameter = "$AutoMove";
                    break;
                case Engines.eProperties.NoTask:
                    sCommandParameter = "$NoTask";
                    break;
                case Engines.eProperties.NoRestart:
                    sCommandParameter = "$NoRestart";
                    break;
                case Engines.eProperties.HealthProbe:
                    sCommandParameter = "$HealthProbe";
                    break;
                case Engines.eProperties.AuthenticationContext:
                    sCommandParameter = "$authContext";
                    break;
                default:
                    // Any other name already shaped like a variable passes through: "$foo_1" is
                    // kept, while "foo" or "$a-b" fail the pattern.
                    Regex variablePattern = new Regex(@"^\$\w+$");
                    if (variablePattern.IsMatch(argument))
                    {
                        sCommandParameter = argument;
                    }
                    else
                    {
                        logger.Warn("Unidentified PowerShell variable: {0}", argument);
                        // An empty result tells PipelineInvokeParameterizedScript to skip the
                        // pair.
                        sCommandParameter = string.Empty;
                    }
                    break;
            }

            return sCommandParameter;
        }

        /// <summary>
        /// Creates Runspace
        /// </summary>
        private void SetupRunspace()
        {
            // The runspace is opened at once so pipelines can be created from it straight away.
            _runspace = RunspaceFactory.CreateRunspace();
            _runspace.Open();
        }

        /// <summary>
        /// Creates RunspaceInvoker
        /// </summary>
        private void SetupRunspaceInvoke()
        {
            // The runspace must exist before RunspaceInvoke wraps it.
            OpenRunspaceIfClosed();
            scriptInvoker = new RunspaceInvoke(_runspace);
        }

        /// <summary>
        /// Makes a new Runspace if the previous was closed
        /// </summary>
        private void OpenRunspaceIfClosed()
        {
            // Tests only for null, not for an open or closed state. Dispose nulls the field, so
            // the next call here opens a fresh runspace.
            if (_runspace == null)
            {
                SetupRunspace();
            }
        }

        /// <summary>
        /// Run a registered PowerShell Script using PowerShell.Invoke
        /// </summary>
        /// <param name="script"></param>
        /// <param name="errors"></param>
        /// <returns></returns>
        public ICollection<PSObject> RunspaceInvoke(string script, out IList errors)
        {
            // No input objects are passed to the script.
            return RunspaceInvoke(script, null, out errors);
        }

        /// <summary>
        /// Run a registered PowerShell Script using PowerShell.Invoke
        /// </summary>
        /// <param name="script"></param>
        /// <param name="input"></param>
        /// <param name="errors"></param>
        /// <returns></returns>
        private ICollection<PSObject> RunspaceInvoke(string script, IEnumerable input, out IList errors)
        {
            // Created on the first call. After Dispose sets it to null, it is rebuilt against the
            // new runspace.
            if (scriptInvoker == null)
            {
                SetupRunspaceInvoke();
            }

            // Returns the script's output objects, and errors receives the error records the
            // script wrote.
            return scriptInvoker.Invoke(script, input, out errors);
        }

        /// <summary>
        /// Run a registered PowerShell Script using PowerShell.Invoke using Named Parameters
        /// </summary>
        /// <param name="script"></param>
        /// <param name="replacementVariables"></param>
        /// <returns></returns>
        public string PipelineInvokeParameterized(string script, List<NameValueStringPair> replacementVariables, bool traceScript = false)
        {       
            // Builds the same pipeline as PipelineInvokeParameterizedScript and flattens its
            // results to text.
            ICollection<PSObject> psObjects = PipelineInvokeParameterizedScript(script, replacementVariables, traceScript);
            StringBuilder sb = new StringBuilder();
            // Each result is written followed by a line break. Because the pipeline ends in
            // Out-String without -Stream, this is normally a single string holding all the
            // formatted output.
            foreach (PSObject psObject in psObjects)
            {
                sb.Append(psObject);
                sb.AppendLine();
            }

            return sb.ToString();
        }


        /// <summary>
        /// Run a registered PowerShell Script using PowerShell.Invoke using Named Parameters
        /// </summary>
        /// <param name="script"></param>
        /// <param name="replacementVariables"></param>
        /// <returns></returns>
        public ICollection<PSObject> PipelineInvokeParameterizedScript(string script, List<NameValueStringPair> replacementVariables, bool traceScript = false)
        {
            // Each recognised name adds a "name," declaration to the param block and a bound
            // parameter; unrecognised names are dropped silently after the warning.
            return RunScript(script,
                (scriptPrefix, debugText, paramList) =>
                {
                    // replacementVariables must not be null, since it is enumerated directly.
                    foreach (NameValueStringPair replacementVariable in replacementVariables)
                    {
                        string sCommandParameter = GetCommandParameterName(replacementVariable.Name);
                        if (!string.IsNullOrEmpty(sCommandParameter))
                        {
                            scriptPrefix.AppendFormat("{0},", sCommandParameter);
                            // Bound by name without the '$'. A pair whose name maps to
                            // $computername binds its value to the parameter computername, which
                            // the param text appended above declares.
                            CommandParameter cmdParam = new CommandParameter(sCommandParameter.TrimStart('$'), replacementVariable.Value);
                            paramList.Add(cmdParam);

                            if (traceScript)
                            {
                                // Values of the two credential variables are traced as empty;
                                // every other value is logged as given.
                                string sDebugCommandParameterValue = (sCommandParameter == "$srcCred" || sCommandParameter == "$destCred") ? String.Empty : replacementVariable.Value;
                                debugText.AppendLine(@"set variable: '" + sCommandParameter + "' value: '" + sDebugCommandParameterValue + "'");
                            }
                        }
                    }
                },
                traceScript);
        }

        /// <summary>
        /// Run a registered PowerShell Script using PowerShell.Invoke using a single Named Parameter
        /// </summary>
        /// <param name="script"></param>
        /// <param name="parameterName"></param>
        /// <param name="parameterValue"></param>
        /// <param name="traceScript"></param>
        /// <returns></returns>
        public ICollection<PSObject> PipelineInvokeWithCustomObjectScript(string script, string parameterName, object parameterValue, bool traceScript = false)
        {
            return RunScript(script,
                (scriptPrefix, debugText, paramList) =>
                {
                    // parameterName is given without '$', and the value can be any object, not
                    // only a string. Nothing is added to debugText, so tracing logs only the
                    // script.
                    scriptPrefix.Append("$" + parameterName + ",");
                    CommandParameter cmdParam = new CommandParameter(parameterName, parameterValue);
                    paramList.Add(cmdParam);
                },
                traceScript);            
        }

        /// <summary>
        /// Builds one pipeline per call and invokes it synchronously. The pipeline runs the
        /// caller's script wrapped in a param block, with bound parameters, piped to Out-String.
        /// </summary>
        private ICollection<PSObject> RunScript(string script, Action<StringBuilder, StringBuilder, List<CommandParameter>> preparePowerShellCommand, bool traceScript = false)
        {
            // Recreates the runspace if Dispose has run.
            OpenRunspaceIfClosed();

            Pipeline pipeline = _runspace.CreatePipeline();

            List<CommandParameter> paramList = new List<CommandParameter>();

            // Every script declares $CommandId first and gets this executor's GUID for it. The
            // callback appends further declarations, each ending in a comma.
            StringBuilder scriptText = new StringBuilder(@"param($CommandId,");
            paramList.Add(new CommandParameter("CommandId", CommandIdText));

            StringBuilder debugText = new StringBuilder();
            // The callback fills all three builders before anything is logged or assembled, so the
            // trace shows the variables it added.
            preparePowerShellCommand(scriptText, debugText, paramList);

            if (traceScript)
            {
                logger.Trace("");
                logger.Trace("############### PowerShell Script ###############");
                logger.Trace(debugText.ToString());
                logger.Trace(script);
                logger.Trace("#################################################");
            }

            // The trailing comma of the last declaration is trimmed and the param block closed
            // before the caller's script.
            script = string.Format("{0})\r\n{1}\r\n", scriptText.ToString().TrimEnd(','), script);
            // With no extra parameters the text becomes "param($CommandId)" followed by the
            // script; with one more it is "param($CommandId,$computername)". The text is treated
            // as a script rather than a command name, and no local scope is requested.
            Command cmd = new Command(script, true, false);
            foreach (CommandParameter param in paramList)
            {
                // Each parameter binds by name to a declaration in the param block.
                cmd.Parameters.Add(param);
            }

            pipeline.Commands.Add(cmd);
            // Out-String gathers all output into formatted text.
            pipeline.Commands.Add("Out-String");

            try
            {
                ICollection<PSObject> returnValues = pipeline.Invoke();
                return returnValues;
            }
            catch (Exception exe)
            {
                // When the run throws, any error records in the error stream are drained and
                // logged with the exception. With an empty error stream, nothing extra is logged.
                if (pipeline.Error.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    while (!pipeline.Error.EndOfPipeline)
                    {
                        sb.AppendLine(pipeline.Error.Read().ToString());
                    }

                    logger.Error(exe, sb.ToString());
                }

                // Rethrows the original exception with its stack intact.
                throw;
            }
        }

        /// <summary>
        /// Run a registered PowerShell Script using PowerShell.Invoke
        /// using Named Parameters identified by $ in the script text
        /// the parameters are replaced with their $ stripped counterpart
        /// if the name is not recognized in the Enum: {PowerShellFunctionConstants.Properties}
        /// the original script is maintained.
        /// </summary>
        /// <param name="script"></param>
        /// <param name="replacementVariables"></param>
        /// <returns></returns>
        public string PipelineInvokeLegacy(string script, List<NameValueStringPair> replacementVariables)
        {
            OpenRunspaceIfClosed();

            // The script is logged before any value is spliced in.
            logger.Debug("Script:{0}", script);

            Pipeline pipeline;
            StringBuilder e = new StringBuilder();
            if (replacementVariables != null)
            {
                foreach (NameValueStringPair replacementVariable in replacementVariables)
                {
                    // A pair is applied only when its name is non-empty, its value is non-null and
                    // the name occurs in the script text. An empty value is allowed and deletes
                    // every occurrence of the name.
                    if (!string.IsNullOrEmpty(replacementVariable.Name) && replacementVariable.Value != null && script.Contains(replacementVariable.Name))
                    {
                        // Only names exactly "srcCred" or "destCred" are masked in the trace.
                        string sDebugCommandParameterValue = (replacementVariable.Name == "srcCred" || replacementVariable.Name == "destCred") ? String.Empty : replacementVariable.Value;
                        e.AppendLine(@"set variable: '" + replacementVariable.Name + "' value: '" + sDebugCommandParameterValue + "'");
                        // Plain text replacement of every occurrence, in list order, so text
                        // inserted by one pair can match a later pair's name. With Name "$server"
                        // and Value "web1", "Test-Connection $server" becomes "Test-Connection
                        // web1", and "$server" would also match inside "$serverName".
                        script = script.Replace(replacementVariable.Name, replacementVariable.Value);
                    }
                }
            }

            // The command-id token is replaced with this executor's GUID after all the variables.
            script = script.Replace(PowerShellFunctionConstants.Commandid, this.CommandIdText);
            logger.Trace("Script Info:\r\n{0}", e.ToString());

            pipeline = _runspace.CreatePipeline();
            // AddScript runs the finished text as a script.
            pipeline.Commands.AddScript(script);
            pipeline.Commands.Add(new Command("Out-String"));

            {
                ICollection<PSObject> psObjects = null;
                StringBuilder sb = null;
                try
                {
                    psObjects = pipeline.Invoke();
                }
                catch (Exception exe)
                {
                    // As in RunScript, error records are drained and logged with the exception
                    // before it is rethrown.
                    if (pipeline.Error.Count > 0)
                    {
                        sb = new StringBuilder();
                        while (!pipeline.Error.EndOfPipeline)
                        {
                            sb.AppendLine(pipeline.Error.Read().ToString());
                        }

                        logger.Error(exe, sb.ToString());
                    }

                    throw;
                }

                sb = new StringBuilder();
                // Same flattening as PipelineInvokeParameterized: each result followed by a line
                // break.
                foreach (PSObject psObject in psObjects)
                {
                    sb.Append(psObject);
                    sb.AppendLine();
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Run a registered PowerShell Script using PowerShell.Invoke
        /// </summary>
        /// <param name="script"></param>
        /// <returns></returns>
        public string PipelineInvoke(string script)
        {
            OpenRunspaceIfClosed();

            Pipeline pipeline = _runspace.CreatePipeline();
            pipeline.Commands.AddScript(script);
            Command cmd = new Command("Out-String");
            // Lines are wrapped at 120 columns, and -Stream makes each line its own result string.
            cmd.Parameters.Add("Width", 120);
            cmd.Parameters.Add("Stream");
            pipeline.Commands.Add(cmd);

            // Writes each state change, and the output count at that moment, to the console.
            pipeline.StateChanged += new EventHandler<PipelineStateEventArgs>(delegate (object sender, PipelineStateEventArgs args)
            {
                Pipeline changedPipeline = (Pipeline)sender;
                Console.WriteLine("State Changed: {0}", args.PipelineStateInfo.State);
                Console.WriteLine("Output Count: {0}", changedPipeline.Output.Count);
            });

            Collection<PSObject> results = pipeline.Invoke();

            StringBuilder output = new StringBuilder();
            foreach (PSObject result in results)
            {
                // Each line is trimmed of leading and trailing whitespace, indentation included,
                // before a line break is added.
                output.AppendLine(result.ToString().Trim());
            }

            return output.ToString();
        }

        #region IDisposable Members

        /// <summary>
        /// Closes and disposes the runspace, then clears both fields so the next call builds a new
        /// runspace and script invoker. A second call finds the field null and only clears the
        /// fields again.
        /// </summary>
        public void Dispose()
        {
            if (_runspace != null)
            {
                _runspace.Close();
                _runspace.Dispose();
            }

            scriptInvoker = null;
            _runspace = null;
        }

        #endregion
    }
}
