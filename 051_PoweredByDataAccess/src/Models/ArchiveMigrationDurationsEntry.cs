/*
 * Holds the start and completion times of one archived migration.
 */
using System;

namespace PoweredBy.DataAccess.Models;

public class ArchiveMigrationDurationsEntry
{
    public DateTime StartDate { get; set; }
    public DateTime CompletedDate { get; set; }
}
