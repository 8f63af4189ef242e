/*
 * Works out which configuration-model properties to hide for a source and destination platform by
 * reading IgnoreForPlatform attributes through reflection over this assembly. It can also unpack
 * an embedded dlp.py script into the resources folder under a version-stamped file name. Unpacking
 * runs under a named mutex and checks for an existing file before writing. Any error during
 * extraction is logged and swallowed.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.HiddenConfigSettings;
using mireza.Migration.Core.Interfaces;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using NLog;
using System;
using System.IO;
using System.Reflection;

namespace PoweredBy.Domain.Resources
{
  public class ResourcesManager : IResourcesManager
  {
    private static readonly Logger Logger = LogManager.GetLogger(nameof(ResourcesManager));

    private readonly IDbAccessCreator mDbAccessCreator;
    private readonly string mVersion;
    private readonly Assembly mCurrent;


    public ResourcesManager(IDbAccessCreator dbAccessCreator)
    {
      mDbAccessCreator = dbAccessCreator ?? throw new ArgumentNullException(nameof(dbAccessCreator));
      mCurrent = Assembly.GetExecutingAssembly();
      mVersion = mCurrent.GetName().Version.ToString();
    }

    /// <summary>
    /// The settings of the named configuration models (types of this assembly, by simple name)
    /// that IgnoreForPlatform hides for the source or the destination platform.
    /// </summary>
    public IList<HiddenConfigSetting> GetHiddenConfigSettings(FolderContext folderContext, MigrationPlatformExport source, MigrationPlatformImport destination, IList<string> modelNames)
    {
      var result = new List<HiddenConfigSetting>();
      if (modelNames == null) return result;
      // Matching uses the simple type name, so two classes with the same name in different
      // namespaces both contribute. Names with no matching class are skipped silently, and a null
      // list yields an empty result.
      var types = mCurrent.GetTypes().Where(t => t.IsClass && modelNames.Contains(t.Name));
      foreach (var type in types)
      {
        // Public instance properties include inherited ones, so a property declared on a base
        // class is reported under the derived model's name.
        foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
          var ignore = property.GetCustomAttribute<IgnoreForPlatformAttribute>(true);
          if (ignore != null && (ignore.Ignore(source) || ignore.Ignore(destination)))
            result.Add(new HiddenConfigSetting { ModelName = type.Name, PropertyName = property.Name });
        }
      }
      return result;
    }

    private bool IsResourceAlreadyExtracted(FolderContext folderContext)
    {
      return SafeFileUtils.Exists(GetDlpResourcePath(folderContext));
    }

    private string GetDlpResourcePath(FolderContext folderContext)
    {
      return Path.Combine(folderContext.GetResourcesFolder(), string.Format($"dlp_{mVersion}.py"));
    }

    private string GetDlpResourceName()
    {
      return string.Format($"dlp_{mVersion}.py");
    }

    private void UnpackDlpResource(FolderContext context)
    {
      // The DLP_LOCK mutex keeps concurrent callers from writing the file at the same time.
      // Because the existence check in UnpackDlp runs under the lock, only the first caller
      // extracts.
      MutexLocker.LockAndExecute(() => { UnpackDlp(context); }, "DLP_LOCK");
    }

    private void UnpackDlp(FolderContext context)
    {
      try
      {
        if (IsResourceAlreadyExtracted(context)) return;
        var outputPath = GetDlpResourcePath(context);
        Logger.Trace("Unpacking {0}", outputPath);
        
        const string resourceName = "PoweredBy.Domain.Resources.dlp.py";
        using (var resource = mCurrent.GetManifestResourceStream(resourceName))
        {
          // When the manifest resource is missing, it is logged and nothing is created, so
          // IsResourceAlreadyExtracted stays false and a later call tries again.
          if (resource == null)
          {
            Logger.Error("Resource '{0}' was not found", resourceName);
            return;
          }
          Directory.CreateDirectory(context.GetResourcesFolder());
          using (var fs = File.Create(outputPath))
          {

            resource.CopyTo(fs);
          }
        }
        Logger.Trace("Done unpacking {0}", outputPath);
      }
      catch (Exception e)
      {
        Logger.Error(e, "Error while unpacking the dlp");
        //ignore. This script is optional. No need for further handling
      }
    }
  }
}
