/*
 * Declares storage for internal migration process records keyed by a string id, with string
 * migration data and a start date that can be updated.
 */
using PoweredBy.DataAccess.Models;
using System;

namespace PoweredBy.DataAccess.Repositories
{
    public interface IMigrationProcessInternalRepository
    {
        void Insert(string id, string migrationData);
        void Delete(string id);
        void Cleanup();

        MigrationProcessInternalEntry Get(string id);
        void UpdateMigrationStartDate(string id, DateTime migrationStartDate);
    }
}
