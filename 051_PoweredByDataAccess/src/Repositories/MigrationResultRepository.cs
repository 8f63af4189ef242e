/*
 * Stores migration results as a binary blob per archive id. Insert copies the stream into a byte
 * array sized to the stream's length and passes it, with the archive id and date, to the insert
 * procedure, returning the int the procedure yields first. Get reads the row into a private DTO
 * through a local retrying query and wraps the bytes in a MemoryStream. Delete removes rows by
 * archive id.
 */
using mireza.Common;
using Dapper;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using System.Data;
using System.IO;
using System.Linq;

namespace PoweredBy.DataAccess.Repositories
{
    public class MigrationResultRepository : BaseRepository<MigrationResultEntry>, IMigrationResultRepository
    {
        private const string GET_STORED_PROCEDURE = "GetMigrationResult";
        private const string INSERT_STORED_PROCEDURE = "InsertMigrationResult";
        private const string DELETE_STORED_PROCEDURE = "DeleteMigrationResult";

        public MigrationResultRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) : base(connectionFactory, retryExecuter)
        {
        }

        public int Insert(int archiveId, DateTime dateTime, Stream results)
        {
            // The buffer size comes from results.Length, so the stream has to report a length;
            // Stream.Length throws NotSupportedException on streams that cannot seek.
            byte[] targetBuffer = new byte[results.Length];
            StreamUtils.CopyStreamToFixedSizeByteArray(results, ref targetBuffer);
            return ExecuteScalar<int>(INSERT_STORED_PROCEDURE, new
            {
                ArchiveId = archiveId,
                Date = dateTime,
                Results = targetBuffer
            });
        }

        public MigrationResultEntry Get(int archiveId)
        {
            // Reading into the DTO lets Dapper map the binary column to a byte[], which is then
            // wrapped as a stream for the entry.
            MigrationResultDto dto = Get<MigrationResultDto>(GET_STORED_PROCEDURE, new
            {
                ArchiveId = archiveId
            });

            MigrationResultEntry entry = new MigrationResultEntry()
            {
                ArchiveId = dto.ArchiveId,
                Id = dto.Id,
                Date = dto.Date,
                Results = new MemoryStream(dto.Results)
            };
            return entry;
        }

        public void Delete(int archiveId)
        {
            Execute(DELETE_STORED_PROCEDURE, new
            {
                ArchiveId = archiveId
            });
        }

        /// <summary>
        /// Follows the same retry and connection block as the other repositories, but is generic in
        /// the row type so it can read the DTO; SingleOrDefault yields the default value for no row
        /// and throws on more than one.
        /// </summary>
        private TEntry Get<TEntry>(string sp, object parameters)
        {
            return _retryExecuter.Execute(() =>
            {
                using (IDbConnection connection = _connectionFactory.CreateConnection())
                {
                    OpenConnection(connection, sp);

                    return connection.Query<TEntry>(
                        sp,
                        parameters,
                        commandType: CommandType.StoredProcedure
                    ).SingleOrDefault();
                }
            },
                QueryLogInfo(sp));
        }

        /// <summary>
        /// Mirrors the result columns, with Results as raw bytes.
        /// </summary>
        class MigrationResultDto
        {
            public int Id { get; set; }
            public int ArchiveId { get; set; }
            public DateTime Date { get; set; }
            public byte[] Results { get; set; }
        }
    }
}
