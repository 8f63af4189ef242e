/*
 * Stores migration results as a byte array per archive id and hands them to callers as a stream.
 * Insert reads the whole stream into an array sized from its Length and binds it. Get reads the
 * row into a private DTO whose Results is a byte array and wraps those bytes in a MemoryStream.
 * Delete removes by archive id.
 */
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using mireza.Common;

namespace PoweredBy.DataAccess.PostgreRepositories;

public class MigrationResultRepositoryPostgre : BaseRepositoryPostgre<MigrationResultEntry>, IMigrationResultRepository
{
    #region Fields

    private const string GET_STORED_PROCEDURE = "GetMigrationResult";
    private const string INSERT_STORED_PROCEDURE = "InsertMigrationResult";
    private const string DELETE_STORED_PROCEDURE = "DeleteMigrationResult";

    #endregion

    #region Constructor

    public MigrationResultRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) : base(connectionFactory, retryExecuter)
    {
    }

    #endregion

    #region Methods

    public int Insert(int archiveId, DateTime dateTime, Stream results)
    {
        // Sizing from Length needs a stream that reports its length; a non-seekable stream throws
        // NotSupportedException here.
        var resultsArray = new byte[results.Length];
        StreamUtils.CopyStreamToFixedSizeByteArray(results, ref resultsArray, 0);

        return ExecuteScalarFunctionInternal<int>(INSERT_STORED_PROCEDURE, new
        {
            ArchiveId = archiveId,
            Date = dateTime,
            Results = resultsArray
        });
    }

    public MigrationResultEntry Get(int archiveId)
    {
        var result = Get<MigrationResultDto>(GET_STORED_PROCEDURE, new
        {
            ArchiveId = archiveId
        });

        // The MemoryStream wraps the returned array without copying and starts at position 0, so
        // callers can read it right away.
        return new MigrationResultEntry()
        {
            ArchiveId = result.ArchiveId,
            Id = result.Id,
            Date = result.Date,
            Results = new MemoryStream(result.Results)
        };
    }

    public void Delete(int archiveId)
    {
        ExecuteFunction(DELETE_STORED_PROCEDURE, new
        {
            ArchiveId = archiveId
        });
    }

    /// <summary>
    /// Lets the single-row helper map into the DTO rather than into MigrationResultEntry.
    /// </summary>
    private TEntry Get<TEntry>(string sp, object parameters)
    {
        return ExecuteSingleFunctionInternal<TEntry>(sp, parameters);
    }

    #endregion

    #region Nested types

    private class MigrationResultDto
    {
        public int Id { get; set; }

        public int ArchiveId { get; set; }

        public DateTime Date { get; set; }

        public byte[] Results { get; set; }
    }

    #endregion
}
