/*
 * Declares storage of migration results per int archive id, written from a Stream, with Insert
 * returning an int.
 */
using System;
using System.IO;
using PoweredBy.DataAccess.Models;

namespace PoweredBy.DataAccess.Repositories
{
    public interface IMigrationResultRepository
    {
        int Insert(int archiveId, DateTime dateTime, Stream results);
        MigrationResultEntry Get(int archiveId);
        void Delete(int archiveId);
    }
}
