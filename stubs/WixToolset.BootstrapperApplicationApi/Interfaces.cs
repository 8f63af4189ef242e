// Stand-in for the Burn engine's API (WixToolset.BootstrapperApplicationApi): the engine, the command
// line and the bundle's facts, as the installer's bootstrapper application calls them.
using System;
using System.Collections.Generic;

namespace WixToolset.BootstrapperApplicationApi
{
    /// <summary>The engine: its variables, its log and the detect, plan and apply phases.</summary>
    public interface IEngine
    {
        void Log(LogLevel level, string message);
        string GetVariableString(string name);
        void SetVariableString(string name, string value, bool formatted);
        string FormatString(string format);
        void Detect();
        void Plan(LaunchAction action, BundleScope scope);
        void Apply(IntPtr hwndParent);
        void Quit(int exitCode);
    }

    /// <summary>How the bundle was started.</summary>
    public interface IBootstrapperCommand
    {
        LaunchAction Action { get; }
        IMbaCommand ParseCommandLine();
    }

    /// <summary>The command line, parsed: NAME=value pairs become Variables.</summary>
    public interface IMbaCommand
    {
        IList<KeyValuePair<string, string>> Variables { get; }
        string[] UnknownCommandLineArgs { get; }
    }

    /// <summary>The bundle's facts.</summary>
    public interface IBundleInfo
    {
        string Name { get; }
    }
}
