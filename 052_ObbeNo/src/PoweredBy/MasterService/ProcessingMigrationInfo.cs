/*
 * Captures a snapshot of a ProcessingMigration: a copied configuration with its storage context
 * initialized, the run's identifiers and request fields, and the elapsed time. It also builds a
 * lookup of user configurations by import name. Values are read once in the constructor, so later
 * changes to the source, such as a new stop reason, are not reflected.
 */
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PoweredBy.MasterService;

public class ProcessingMigrationInfo
{
    public ProcessingMigrationInfo(ProcessingMigration processingMigration)
    {
        Configuration = CoreConfigurationUtils.CopyConfiguration(processingMigration.Configuration);
        this.Configuration.InitStorageContext();
        this.Restored = processingMigration.Restored;
        this.OverallMigrationId = processingMigration.MigrationData.ApplicationName;
        this.CheckUsersOnly = processingMigration.MigrationData.CheckUsersOnly;
        // Fixed at construction time, unlike the live value on ProcessingMigration.
        this.TotalElapsedTimeMigration = processingMigration.TotalElapsedTimeMigration;
        this.IsRequestForDesktop = processingMigration.MigrationData.IsRequestForDesktop;
        this.CustomerId = processingMigration.MigrationData.CustomerId;
        this.UserId = processingMigration.MigrationData.UserId;
        this.UserName = processingMigration.MigrationData.UserName;
        this.StopReason = processingMigration.StopReason;
        this.SessionId = processingMigration.MigrationData.SessionId;
        this.BatchConfigSettingsHash = processingMigration.MigrationData.BatchConfigSettingsHash;

        // With multiple sources, users are grouped by lower-cased import name and the first of
        // each group is kept under its original spelling. Example: "Anna" then "anna" leave one
        // entry keyed "Anna", and lookups still use the default case-sensitive comparer.
        if (Configuration.IsMultipleSourceAllowed)
        {
            this.UsersByImportName =
                processingMigration.Configuration.UserConfigurations.GroupBy(e => e.ImportName.ToLower())
                    .Select(e => e.First())
                    .ToDictionary((e) => e.ImportName);
        }
        else
        {
            // Otherwise import names must be unique as given; ToDictionary throws
            // ArgumentException on a duplicate.
            this.UsersByImportName = processingMigration.Configuration.UserConfigurations.ToDictionary(e => e.ImportName);
        }

        this.ProjectId = processingMigration.MigrationData.ProjectId;
        ConfigurationName = processingMigration.MigrationData.ConfigurationName;
    }

    public Configuration Configuration { get; }

    public Guid ProjectId { get; }

    public string ConfigurationName { get; }

    public bool Restored { get; }

    public string OverallMigrationId { get; }

    public bool CheckUsersOnly { get; }

    public TimeSpan TotalElapsedTimeMigration { get; }

    public bool IsRequestForDesktop { get; }

    public Guid CustomerId { get; }

    public Guid UserId { get; set; }

    public string UserName { get; set; }

    public StopReason StopReason { get; }

    public Guid? SessionId { get; set; }

    public string BatchConfigSettingsHash { get; set; }

    public Dictionary<string, UserConfiguration> UsersByImportName { get; }
}
