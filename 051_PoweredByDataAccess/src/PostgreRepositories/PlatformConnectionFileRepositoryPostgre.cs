/*
 * Stores connection files so that Data is encrypted before it is written and decrypted after it is
 * read, whenever an instance id is available. The key for each file is a secret string followed by
 * the file's ConnectionId and Name, so both fields must match the values used when the file was
 * written. The secret is the instance id, except for the by-connection lookup, where the caller
 * gives it. Insert and Update encrypt the caller's entity in place. GetById, GetAll,
 * GetConnectionFileByConnectionId and Update decrypt in place.
 */
using mireza.Common;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace PoweredBy.DataAccess.PostgreRepositories
{
    /// <summary>
    /// Provides methods for accessing and managing migration data files in the application's database.
    /// </summary>
    /// <remarks>This repository encapsulates all data access logic related to migration data files,
    /// including retrieval, creation, updating, and deletion operations. Use this class to interact with persisted
    /// migration file information, such as fetching data by identifier or connection identifier. All methods and
    /// properties are intended to be used via dependency injection in the application's data access
    /// layer.</remarks>
    public class PlatformConnectionFileRepositoryPostgre : RepositoryPostgre<PlatformConnectionFile, int>, IPlatformConnectionFileRepository
    {
        /// <summary>
        /// The first two function names are both GetPlatformConnectionFiles.
        /// GetConnectionFileByConnectionId calls _getByIdSp with a null Id and a ConnectionId to
        /// select by connection instead of by id.
        /// </summary>
        public PlatformConnectionFileRepositoryPostgre(IConnectionFactory sqlConnectionFactory, IRetryExecuter retryExecuter) :
            base(sqlConnectionFactory, retryExecuter, "GetPlatformConnectionFiles", "GetPlatformConnectionFiles", "InsertPlatformConnectionFile", "DeletePlatformConnectionFile", "UpdatePlatformConnectionFile")
        { }

        /// <summary>
        /// Decrypts with the caller's key rather than the instance id. With a null key, or a key
        /// whose decryption throws, the stored Data comes back unchanged.
        /// </summary>
        public PlatformConnectionFile GetConnectionFileByConnectionId(int connectionId, string key)
        {
            PlatformConnectionFile connectionFile = ExecuteSingleFunctionInternal<PlatformConnectionFile>(_getByIdSp, new { Id = (int?)null, ConnectionId = connectionId });
            if(connectionFile != null)
            {
                PlatformConnectionFileRepositoryPostgre.DecryptData(connectionFile, key);
            }
            return connectionFile;
        }

        /// <summary>
        /// Reads the size through its own scalar function, so no Data is loaded or decrypted here.
        /// </summary>
        public long? GetConnectionFileSize(int connectionId)
        {
            return ExecuteScalarFunctionInternal<long?>("GetPlatformConnectionFileSize", new { ConnectionId = connectionId });
        }

        /// <summary>
        /// Encrypt data.
        /// Decrypt is carried out with the repository context.    
        /// </summary>
        private static void EncryptData(PlatformConnectionFile entity)
        {
            // Encryption is skipped when there is no instance id or no Data, and the row is then
            // stored as given. The matching decrypt with a null key also does nothing, so the
            // round trip stays consistent.
            string instanceId = InstanceHelper.GetInstanceId();
            if (instanceId != null && entity.Data != null)
            {
                // Example: instance id "X", ConnectionId 7 and Name "a.cfg" give the key
                // "X7a.cfg". Renaming a file or moving it to another connection therefore needs it
                // to be re-encrypted.
                entity.Data = StringUtil.En(entity.Data, instanceId + entity.ConnectionId.ToString() + entity.Name);
            }
        }

        #region Decrypt Method
        /// <summary>
        /// The single-entity overloads wrap the file in a one-element array so every path shares
        /// the loop below.
        /// </summary>
        private static void DecryptData(PlatformConnectionFile connectionFile)
        {
            PlatformConnectionFileRepositoryPostgre.DecryptData(new PlatformConnectionFile[] { connectionFile }, InstanceHelper.GetInstanceId());
        }

        private static void DecryptData(PlatformConnectionFile connectionFile, string key)
        {
            PlatformConnectionFileRepositoryPostgre.DecryptData(new PlatformConnectionFile[] { connectionFile }, key);
        }

        private static void DecryptData(IEnumerable<PlatformConnectionFile> connectionFiles)
        {
            PlatformConnectionFileRepositoryPostgre.DecryptData(connectionFiles, InstanceHelper.GetInstanceId());
        }

        /// <summary>
        /// A null key leaves every file unchanged. A file whose decryption throws keeps its stored
        /// Data, and the loop goes on to the next file.
        /// </summary>
        private static void DecryptData(IEnumerable<PlatformConnectionFile> connectionFiles, string key)
        {
            if (key != null)
            {
                foreach (PlatformConnectionFile connectionFile in connectionFiles)
                {
                    try
                    {
                        connectionFile.Data = StringUtil.De(connectionFile.Data, key + connectionFile.ConnectionId.ToString() + connectionFile.Name);
                    }
                    catch
                    {
                        // ignore this file.
                    }
                }
            }
        }
        /// <summary>
        /// Hides rather than overrides the base GetById. Only calls made through this class type
        /// decrypt Data; a call through a base-class reference returns Data as stored.
        /// </summary>
        public new PlatformConnectionFile GetById(int entryId)
        {
            PlatformConnectionFile entry = base.GetById(entryId);
            if (entry != null)
            {
                PlatformConnectionFileRepositoryPostgre.DecryptData(entry);
            }
            return entry;
        }

        /// <summary>
        /// Hides the base GetAll in the same way as GetById. A null or empty result is returned
        /// without any decryption.
        /// </summary>
        public new IEnumerable<PlatformConnectionFile> GetAll()
        {
            IEnumerable<PlatformConnectionFile> entries = base.GetAll();
            if(entries != null && entries.Any())
            {
                PlatformConnectionFileRepositoryPostgre.DecryptData(entries);
            }

            return entries;
        }

        /// <summary>
        /// Data is encrypted on the caller's entity itself and not decrypted back, so after Insert
        /// the entity holds what was stored.
        /// </summary>
        public void Insert(PlatformConnectionFile entity)
        {
            PlatformConnectionFileRepositoryPostgre.EncryptData(entity);
            ExecuteFunction(_insertSp, new
            {
                entity.ConnectionId,
                entity.Name,
                entity.SettingPropertyName,
                entity.Data
            });
        }

        public void Update(PlatformConnectionFile entity)
        {
            PlatformConnectionFileRepositoryPostgre.EncryptData(entity);
            ExecuteFunction(_updateSp, new
            {
                entity.Id,
                entity.ConnectionId,
                entity.Name,
                entity.SettingPropertyName,
                entity.Data
            });

            // Restores plain text on the caller's entity after the write, using the same
            // instance-id key that EncryptData used.
            PlatformConnectionFileRepositoryPostgre.DecryptData(entity);
        }
        #endregion
    }
}
