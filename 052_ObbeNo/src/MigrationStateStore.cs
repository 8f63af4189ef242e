/*
 * Persists in-flight migrations and the slave registry as JSON files under relative names, which
 * resolve against the current directory, and reads them back. SaveState and LoadState share one
 * lock, so within this process a load never overlaps a save. Both return false instead of
 * throwing. Loaded migrations are flagged as restored, and registry entries are kept only when
 * their state is present and can be inspected without error.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

using MelveVia.Grpc.Clients.Interfaces;

using PoweredBy.MasterService;
using System.IO;

#endregion

/// <summary>
/// Stores incomplete processing migrations in a File and loads them back to registry at startup
/// </summary>
internal static class MigrationStateStore
{
    #region Private static fields

    /// <summary>
    /// Serializes saves and loads within this process only.
    /// </summary>
    private static readonly object _syncObj = new object();

    #endregion

    #region Public static methods

    public static bool SaveState(ConcurrentDictionary<string, ProcessingMigration> processingMigrations,
        ConcurrentDictionary<string, SlaveServiceInfo> registryItems)
    {
        try
        {
            lock (_syncObj)
            {
                // Processing migrations go to Tasks_Finished.json and the registry goes to
                // Tasks_Processing.json. LoadState reads them back under the same names, so both
                // methods must change together.
                string pmSerialized = Newtonsoft.Json.JsonConvert.SerializeObject(processingMigrations);
                File.WriteAllText("Tasks_Finished.json", pmSerialized);

                string registrySerialized = Newtonsoft.Json.JsonConvert.SerializeObject(registryItems);
                File.WriteAllText("Tasks_Processing.json", registrySerialized);
            }
        }
        catch (Exception)
        {
            // Any failure, including an IO error, yields false. If the second write fails, the
            // first file has already been replaced.
            return false;
        }

        return true;
    }

    public static bool LoadState(out ConcurrentDictionary<string, ProcessingMigration> processingMigrations,
        out ConcurrentDictionary<string, SlaveServiceInfo> registryItems,
        Func<string, MelveVia.Grpc.Clients.Interfaces.ISecondaryMigrationServiceClient> getClient)
    {
        // The outputs start empty, so callers get usable dictionaries even when a file is missing.
        processingMigrations = new ConcurrentDictionary<string, ProcessingMigration>();
        registryItems = new ConcurrentDictionary<string, SlaveServiceInfo>();

        try
        {
            lock (_syncObj)
            {
                if (File.Exists("Tasks_Finished.json"))
                {
                    string pmSerialized = File.ReadAllText("Tasks_Finished.json");

                    // A file that deserializes to null falls back to an empty dictionary.
                    processingMigrations =
                        Newtonsoft.Json.JsonConvert.DeserializeObject<ConcurrentDictionary<string, ProcessingMigration>>(pmSerialized)
                        ?? new ConcurrentDictionary<string, ProcessingMigration>();

                    if (processingMigrations.Count > 0)
                    {
                        foreach (var task in processingMigrations)
                        {
                            // Flags each migration as restored from disk.
                            task.Value.Restored = true;
                        }
                    }
                }

                if (File.Exists("Tasks_Processing.json"))
                {
                    string registrySerialized = File.ReadAllText("Tasks_Processing.json");

                    var registryItems2 =
                        Newtonsoft.Json.JsonConvert.DeserializeObject<ConcurrentDictionary<string, SlaveServiceInfo>>(registrySerialized);

                    foreach (var pair in registryItems2)
                    {
                        try
                        {
                            // Entries with a null State are dropped. GetCopyRunningMigration
                            // serves only as a check, with its result discarded, and an entry
                            // whose call throws is skipped without failing the whole load.
                            if (pair.Value.State != null)
                            {
                                pair.Value.State.GetCopyRunningMigration();
                                registryItems.TryAdd(pair.Key, pair.Value);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
            // An exception outside the per-entry handler returns false, and the outputs then hold
            // whatever was loaded before it.
            return false;
        }

        return true;
    }

    #endregion
}
