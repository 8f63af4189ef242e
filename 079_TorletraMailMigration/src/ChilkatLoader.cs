/*
 * Loads a Chilkat assembly at run time from the executing assembly's directory and creates
 * Chilkat.Email instances by reflection, so callers need no compile-time reference.
 */
using System;
using System.IO;
using System.Reflection;

namespace Torletra.MailMigration
{
  public class ChilkatLoader
  {
    private const string ChilkatRootFileName = "ChilkatDotNet45";
    internal readonly Type emailType;

    public ChilkatLoader(string assemblyNameOverride)
    {
      var cwd = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
      var chilKatFileName = assemblyNameOverride;
      if (String.IsNullOrEmpty(chilKatFileName))
        chilKatFileName = $"{ChilkatRootFileName}-{(IntPtr.Size == 4 ? "32" : "64")}.dll";

      var asm = Assembly.LoadFrom(Path.Combine(cwd, chilKatFileName));
      emailType = asm.GetType("Chilkat.Email");
    }


    public object CreateEmailType()
    {
      return Activator.CreateInstance(emailType);
    }
  }
}
