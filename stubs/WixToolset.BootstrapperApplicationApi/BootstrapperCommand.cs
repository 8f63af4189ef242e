// Stand-in for the Burn engine's API (WixToolset.BootstrapperApplicationApi): the bundle's command
// line. "-uninstall", "-repair" and "-help" (or "/?") choose the action, as Burn's switches do;
// NAME=value sets a bundle variable.
using System;
using System.Collections.Generic;
using System.Linq;

namespace WixToolset.BootstrapperApplicationApi
{
    internal class BootstrapperCommand : IBootstrapperCommand
    {
        private readonly string[] _args;

        /// <param name="commandLineArgs">As Environment.GetCommandLineArgs gives them: the program first.</param>
        public BootstrapperCommand(string[] commandLineArgs)
        {
            _args = commandLineArgs.Skip(1).ToArray();
            Action = LaunchAction.Install;
            foreach (var arg in _args)
            {
                switch (arg.TrimStart('-', '/').ToLowerInvariant())
                {
                    case "uninstall": Action = LaunchAction.Uninstall; break;
                    case "repair": Action = LaunchAction.Repair; break;
                    case "help":
                    case "?": Action = LaunchAction.Help; break;
                }
            }
        }

        public LaunchAction Action { get; }

        public IMbaCommand ParseCommandLine() => new MbaCommand(_args);

        private class MbaCommand : IMbaCommand
        {
            public MbaCommand(IEnumerable<string> args)
            {
                var variables = new List<KeyValuePair<string, string>>();
                var unknown = new List<string>();
                foreach (var arg in args)
                {
                    var eq = arg.IndexOf('=');
                    if (eq > 0 && !arg.StartsWith("-") && !arg.StartsWith("/"))
                    {
                        variables.Add(new KeyValuePair<string, string>(arg.Substring(0, eq), arg.Substring(eq + 1)));
                    }
                    else
                    {
                        unknown.Add(arg);
                    }
                }
                Variables = variables;
                UnknownCommandLineArgs = unknown.ToArray();
            }

            public IList<KeyValuePair<string, string>> Variables { get; }
            public string[] UnknownCommandLineArgs { get; }
        }
    }
}
