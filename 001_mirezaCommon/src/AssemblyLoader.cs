/*
 * Reports whether an assembly loads by partial name, such as the System.Management.Automation
 * constant.
 */
namespace mireza.Common;


public class AssemblyLoader
{
    public const string SystemManagementAutomation = "System.Management.Automation";

    public AssemblyLoader() { }

    public static bool LoadAssembly(string name)
    {
        return System.Reflection.Assembly.LoadWithPartialName(name) != null;
    }

}
