using System;
using System.IO;
using System.Reflection;
using log4net;

namespace Torletra.MailMigration
{
    /// <summary>
    /// Loads the mail parsing assembly from the folder of the running assembly and exposes its
    /// email type, so one build can run as a 32- or 64-bit process.
    /// </summary>
    public class ChilkatLoader
    {
        // x86 or x64 build
        internal readonly Type emailType;

        private const string ChilkatRootFileName = @"ChilkatDotNet45";

        public ChilkatLoader(string assemblyNameOverride)
        {
            var executingFolder = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            var assemblyName = assemblyNameOverride;
            
            if (string.IsNullOrEmpty(assemblyName))
            {
                // IntPtr.Size is 4 in a 32-bit process, so the name becomes ChilkatDotNet45-32.dll
                // there and ChilkatDotNet45-64.dll otherwise.
                assemblyName = ChilkatRootFileName +
                               string.Format("-{0}.dll", IntPtr.Size == 4 ? "32" : "64");
            }

            // The override is also resolved against the executing folder, so it must name a file
            // that sits beside this assembly.
            // Without that file the Chilkat library the engine references (assembly "Chilkat") is used.
            var dllPath = Path.Combine(executingFolder, assemblyName);
            var dotNetDll = File.Exists(dllPath) ? Assembly.LoadFrom(dllPath) : typeof(Chilkat.Email).Assembly;

            emailType = dotNetDll.GetType("Chilkat.Email");
        }

        public object CreateEmailType()
        {
            return Activator.CreateInstance(emailType);
        }
    }
}
