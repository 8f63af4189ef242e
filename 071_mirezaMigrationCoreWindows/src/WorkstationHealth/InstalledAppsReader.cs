/*
 * Collects installed applications from the registry uninstall keys. Read opens the 64-bit machine
 * key, the 32-bit machine key and the current user key, in that order. ListApps turns each subkey
 * that has a DisplayName value into a model, and each batch is then tagged with its scope. Only
 * model properties marked SystemInfoProperty are filled, by reflection. Entries with the same
 * display name are reduced to one, and the overload that takes patterns filters the full result by
 * name.
 */
namespace mireza.Migration.Core.Windows.WorkstationHealth;

using Microsoft.Win32;
using mireza.Migration.Core.Windows.WorkstationHealth.Attributes;
using mireza.Migration.Core.Windows.WorkstationHealth.Interface;
using mireza.Migration.Core.Windows.WorkstationHealth.Models;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System;

public class InstalledAppsReader : IAppsReader, ISystemInfoReader<List<InstalledAppInfoModel>>
{
    /// <summary>
    /// Builds one model per subkey and seeds Guid with the subkey name. Each listed property whose
    /// registry value exists is set from that value's ToString, so a DWORD value becomes decimal
    /// text, and a value named Guid replaces the subkey name.
    /// </summary>
    private List<InstalledAppInfoModel> ListApps(RegistryKey registryKey, IEnumerable<PropertyInfo> properties)
    {
        var tempList = new List<InstalledAppInfoModel>();
        foreach (var guidStr in registryKey.GetSubKeyNames())
        {
            using (var key = registryKey.OpenSubKey(guidStr))
            {
                var app = new InstalledAppInfoModel { Guid = guidStr };
                try
                {
                    // Subkeys that fail to open or have no DisplayName are skipped. So is any
                    // subkey whose reads throw, so a half-filled model is never added.
                    if (key is null ||
                        key.GetValue(nameof(InstalledAppInfoModel.DisplayName)) == null) continue;

                    foreach (var prop in properties)
                        if (key.GetValue(prop.Name) is object value)
                            prop.SetValue(app, value.ToString(), null);
                }
                catch (Exception)
                {
                    continue;
                }

                tempList.Add(app);
            }
        }

        return tempList;
    }

    public List<InstalledAppInfoModel> Read()
    {
        List<InstalledAppInfoModel> measurements;

        // Collects the names of properties that carry SystemInfoProperty. Scope has none, so it is
        // set per batch after ListApps returns.
        var properties = typeof(InstalledAppInfoModel).GetProperties();
        var fields = new List<string>();
        foreach (var p in properties)
            if (Attribute.IsDefined(p, typeof(SystemInfoPropertyAttribute)))
                fields.Add(p.Name);

        var propertiesSelect = properties.Where(x => fields.Contains(x.Name));
        measurements = new List<InstalledAppInfoModel>();
        // A missing key makes OpenSubKey return null, and that source then adds nothing.
        using (var local64Key = Registry.LocalMachine.OpenSubKey(RegistryPaths.LOCAL64_UNINSTALL_PATH))
        {
            if (local64Key is object)
            {
                var localList = ListApps(local64Key, propertiesSelect);
                localList.ForEach(x => x.Scope = "Local machine (64-bit)");
                measurements.AddRange(localList);
            }
        }

        using (var local32Key = Registry.LocalMachine.OpenSubKey(RegistryPaths.LOCAL32_UNINSTALL_PATH))
        {
            if (local32Key is object)
            {
                var localList = ListApps(local32Key, propertiesSelect);
                localList.ForEach(x => x.Scope = "Local machine (32-bit)");
                measurements.AddRange(localList);
            }
        }

        using (var userKey = Registry.CurrentUser.OpenSubKey(RegistryPaths.LOCAL64_UNINSTALL_PATH))
        {
            if (userKey is object)
            {
                var localList = ListApps(userKey, propertiesSelect);
                localList.ForEach(x => x.Scope = "Current user");
                measurements.AddRange(localList);
            }
        }

        // Keeps the first entry for each exact, case-sensitive DisplayName. Batches were added
        // 64-bit, then 32-bit, then user, so an app listed in both the 64-bit and the user key
        // keeps the scope Local machine (64-bit).
        measurements = measurements.GroupBy(x => x.DisplayName)
            .Select(x => x.First()).ToList();

        return measurements;
    }
    public List<InstalledAppInfoModel> Read(List<string> applicationPatterns)
    {

        var res = this.Read();
        // A null or empty pattern list returns everything. Otherwise a name matches on a
        // case-insensitive substring, so the pattern office matches Microsoft Office.
        if(applicationPatterns?.Count > 0)
           res = res.Where(x => applicationPatterns.Any(y => (x.DisplayName.ToLower().Contains(y.ToLower())))).ToList();
        return res;

    }
}
