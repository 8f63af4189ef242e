/*
 * Stores migration results read from a Stream, under an archive id with a timestamp; Insert
 * returns an int.
 */
using PoweredBy.DataAccess.Models;

namespace PoweredBy.DataAccess.Repositories.Interfaces;

public interface IMigrationResultRepository
{
    int Insert(int archiveId, DateTime dateTime, Stream results);
    MigrationResultEntry Get(int archiveId);
    void Delete(int archiveId);
}
