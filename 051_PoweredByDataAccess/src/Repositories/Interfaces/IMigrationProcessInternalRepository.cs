/*
 * Stores migration data as a string under a string id, with lookup, deletion, start date updates
 * and a Cleanup that takes no arguments.
 */
using PoweredBy.DataAccess.Models;

namespace PoweredBy.DataAccess.Repositories.Interfaces;

public interface IMigrationProcessInternalRepository
{
    void Insert(string id, string migrationData);
    void Delete(string id);
    void Cleanup();
    MigrationProcessInternalEntry Get(string id);
    void UpdateMigrationStartDate(string id, DateTime migrationStartDate);
}
