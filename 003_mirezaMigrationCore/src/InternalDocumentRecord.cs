/*
 * Stores one record of a migrated document, tying its original location and source id to its
 * destination, and looks up the newest such record for a user. The lookup picks its search keys by
 * migration platform and its table by whether the migration spans several servers. The persistent
 * subclass is queried as its own type in the single-server case, so it can be stored apart from
 * the base records.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Core
{
    public class InternalDocumentRecord : InternalBase
    {
        #region Static Methods
        /// <summary>
        /// Returns null when the document id is null or empty, when RecordDocumentIds is off, or
        /// when no stored record matches.
        /// </summary>
        public static InternalDocumentRecord TryFindExistingMigratedDocument(Configuration configuration, string userId, string documentId)
        {
            if (!String.IsNullOrEmpty(documentId) && configuration.RecordDocumentIds)
            {
                InternalDocumentRecord document = null;
                List<Common.Database.DbConstraint> constraints = null;
                // Google lookups match a SHA1 hash of the source document id against SourceIdHash;
                // others match the lower-cased id against DestinationId. Both paths lower-case the
                // user id, so stored ids are expected in lower case.
                if (configuration.MigrationPlatform == PlatformType.Google)
                {

                    string sourceIdHash = Common.StringUtil.SHA1($"{documentId}");
                    constraints = new List<Common.Database.DbConstraint>() { new Common.Database.DbConstraint() { Name = "SourceIdHash", Value = sourceIdHash }, new Common.Database.DbConstraint() { Name = "UserId", Value = userId.ToLower() } };
                }
                else
                {
                    constraints = new List<Common.Database.DbConstraint>() { new Common.Database.DbConstraint() { Name = "DestinationId", Value = documentId.ToLower() }, new Common.Database.DbConstraint() { Name = "UserId", Value = userId.ToLower() } };
                }
                // Multi-server runs read base records; otherwise the persistent subclass is read,
                // with the fourth factory flag set to false instead of true.
                if (configuration.MultiServerMigration)
                {
                    List<InternalDocumentRecord> results = DbAccessFactory.Create(configuration, typeof(InternalDocumentRecord), userId, true, true).GetObjects<InternalDocumentRecord>(constraints, null, false, -1);
                    if (results != null && results.Count > 0)
                    {
                        // Several records can match the same keys; the one with the latest
                        // Timestamp wins, and with ties the last in sorted order is taken.
                        document = results.OrderBy(i => i.Timestamp).Last();
                    }
                }
                else
                {
                    List<InternalDocumentRecordPersistent> results = DbAccessFactory.Create(configuration, typeof(InternalDocumentRecordPersistent), userId, true, false).GetObjects<InternalDocumentRecordPersistent>(constraints, null, false, -1);
                    if (results != null && results.Count > 0)
                    {
                        document = results.OrderBy(i => i.Timestamp).Last();
                    }
                }
                if (document != null)
                {
                    _log.Trace($"Find Existing Migrated Document: {documentId} [OriginalLocation: {document.OriginalLocation}, DestinationLocation: {document.DestinationLocation}");
                    return document;
                }
            }

            return null;
        }
        #endregion

        #region Constructors
        public InternalDocumentRecord()
        {
        }

        public InternalDocumentRecord(Configuration configuration, string userId) : base(configuration, userId)
        {
        }
        #endregion

        #region Private Variables
        static readonly NLog.Logger _log = NLog.LogManager.GetLogger("InternalDocumentRecord");
        #endregion

        #region Public Variables
        public string Name { get; set; }
        public bool IsGoogleDocument { get; set; } = false;
        public string OriginalLocation { get; set; }
        [Common.CreateIndex()]
        public string OriginalLocationHash { get; set; }
        public string DestinationLocation { get; set; }
        public string DestinationOwner { get; set; }
        public string DestinationId { get; set; }
        public string SourceId { get; set; }
        public string MimeType { get; set; }
        /// <summary>
        /// MinValue default makes records never given a timestamp sort first, so any stamped match
        /// is chosen over them.
        /// </summary>
        public DateTime Timestamp { get; set; } = DateTime.MinValue;
        #endregion

        #region Public Properties
        [Common.PrimaryKey(true, true, false)]
        public override string Id { get => _id; set => _id = value; }
        #endregion
    }

    /// <summary>
    /// Adds no members; its separate type lets the database layer hold and query these records
    /// apart from the base type.
    /// </summary>
    public class InternalDocumentRecordPersistent : InternalDocumentRecord
    {
        #region Constructors
        public InternalDocumentRecordPersistent()
        {
        }

        public InternalDocumentRecordPersistent(Configuration config, string userId) : base(config, userId)
        {
        }
        #endregion
    }
}
