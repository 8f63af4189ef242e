/*
 * Stores connection files through the generic base repository and passes each file's Data through
 * StringUtil.En on the way in and StringUtil.De on the way out. The key for both is a text string
 * joining the instance id from InstanceHelper (or, for the lookup by connection id, a key from the
 * caller) with the file's ConnectionId and Name. The new members hide the base ones, so the
 * conversion happens only when calls go to this class's members. When the key is null, Data is
 * left as it is in either direction.
 */
using mireza.Common;
using Dapper;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace PoweredBy.DataAccess.Repositories
{
    public partial class PlatformConnectionFileRepository : Repository<PlatformConnectionFile, int>, IPlatformConnectionFileRepository
    {
        public PlatformConnectionFileRepository(IConnectionFactory sqlConnectionFactory, IRetryExecuter retryExecuter) : base(sqlConnectionFactory, retryExecuter, "GetPlatformConnectionFiles", "GetPlatformConnectionFiles", "InsertPlatformConnectionFile", "DeletePlatformConnectionFile", "UpdatePlatformConnectionFile") { }

        #region Get & GetList
        /// <summary>
        /// Reads one file for a connection using a key from the caller instead of the instance id.
        /// It opens its own connection and does not go through the retry executer.
        /// QueryFirstOrDefault returns the first row, or null when there is none.
        /// </summary>
        public PlatformConnectionFile GetConnectionFileByConnectionId(int connectionId, string key)
        {
            using (var connection = _connectionFactory.CreateConnection())
            {
                connection.Open();
                var entry = connection.QueryFirstOrDefault<PlatformConnectionFile>(_getByIdSp, new { connectionId }, commandType: CommandType.StoredProcedure);
                if (entry != null)
                {
                    DecryptData(entry, key);
                }

                return entry;
            }
        }

        /// <summary>
        /// Only a non-null entry is converted; with a null instance id, DecryptData leaves Data as
        /// stored.
        /// </summary>
        public new PlatformConnectionFile GetById(int entryId)
        {
            var entry = base.GetById(entryId);
            if (entry != null)
            {
                DecryptData(entry);
            }

            return entry;
        }

        public new IEnumerable<PlatformConnectionFile> GetAll()
        {
            var entries = base.GetAll();
            // A null or empty result skips conversion and is returned as it came.
            if (entries != null && entries.Any())
            {
                DecryptData(entries);
            }

            return entries;
        }
        #endregion

        #region Insert & Update
        /// <summary>
        /// EncryptData changes entity.Data in place before the base insert, so the caller's object
        /// keeps the converted value afterwards.
        /// </summary>
        public new void Insert(PlatformConnectionFile entity)
        {
            ThrowIf.Argument.IsNull(entity, nameof(entity));

            EncryptData(entity);

            base.Insert(entity);
        }

        public new void Update(PlatformConnectionFile entity)
        {
            ThrowIf.Argument.IsNull(entity, nameof(entity));

            EncryptData(entity);

            base.Update(entity);

            // Runs the De step on the caller's object after the base update. Unlike Insert, the
            // object therefore leaves with Data passed through both En and De.
            DecryptData(entity);
        }
        #endregion

        #region Encryption/Decryption

        private static void EncryptData(PlatformConnectionFile entity)
        {
            var instanceId = InstanceHelper.GetInstanceId();
            if (instanceId != null && entity.Data != null)
            {
                // The key is built by string concatenation; for example, instance id "abc",
                // ConnectionId 7 and Name "f" give "abc7f". Renaming a file or moving it to
                // another connection changes the key used for data already stored.
                entity.Data = StringUtil.En(entity.Data, instanceId + entity.ConnectionId + entity.Name);
            }
        }

        private static void DecryptData(PlatformConnectionFile connectionFile)
        {
            DecryptData(new[] { connectionFile }, InstanceHelper.GetInstanceId());
        }

        private static void DecryptData(PlatformConnectionFile connectionFile, string key)
        {
            DecryptData(new[] { connectionFile }, key);
        }

        private static void DecryptData(IEnumerable<PlatformConnectionFile> connectionFiles)
        {
            DecryptData(connectionFiles, InstanceHelper.GetInstanceId());
        }

        /// <summary>
        /// An exception for one file is caught so the remaining files are still processed. That
        /// file keeps its Data exactly as it was read.
        /// </summary>
        private static void DecryptData(IEnumerable<PlatformConnectionFile> connectionFiles, string key)
        {
            if (key != null)
            {
                foreach (var connectionFile in connectionFiles)
                {
                    try
                    {
                        connectionFile.Data = StringUtil.De(connectionFile.Data, key + connectionFile.ConnectionId + connectionFile.Name);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        #endregion

    }
}
