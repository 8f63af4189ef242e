/*
 * Reports whether an assembly loads by partial name; the loaded Assembly is discarded, so callers
 * learn only true or false.
 */
using System.Reflection;

namespace mireza.Common
{
    public class AssemblyLoader
    {
        public const string SystemManagementAutomation = "System.Management.Automation";

        public AssemblyLoader()
        {
        }

        public static bool LoadAssembly(string name)
        {
            Assembly foundLibrary = Assembly.LoadWithPartialName(name);
            return foundLibrary != null ? true : false;
        }
    }
}
