/*
 * Describes one migrated document, covering its source and destination location, owner, ids, MIME
 * type and timestamp. It also offers two static lookups that decide whether a user's document was
 * already migrated. Both lookups run only when configuration.RecordDocumentIds is set. Each builds
 * a list of DbConstraint filters and queries either this type or InternalDocumentRecordPersistent,
 * depending on MultiServerMigration. When several stored records match, the one with the greatest
 * Timestamp wins. The first lookup matches by source id or its hash. The second loads all of a
 * user's records and compares their original locations with any query string stripped.
 */
using mireza.Common;
using mireza.Common.Database;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace mireza.Migration.Core
{
    using NLog;

    public class InternalDocumentRecord : InternalBase
    {
        #region Logger

        static Logger logger = LogManager.GetLogger("InternalDocumentRecord");
        #endregion Logger
        #region Members
        string name;
        bool isGoogleDocument;
        string originalLocation;
        string originalLocationHash;
        string destinationLocation;
        string destinationOwner;
        string destinationId;
        string sourceId;
        string mimeType;
        DateTime timestamp;
        string id;
        #endregion Members

        #region Properties

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public bool IsGoogleDocument
        {
            get { return isGoogleDocument; }
            set { isGoogleDocument = value; }
        }

        public string OriginalLocation
        {
            get { return originalLocation; }
            set { originalLocation = value; }
        }

        /// <summary>
        /// Indexed; TryFindExistingMigratedDocument filters on this column when the platform is
        /// GoogleAppsMigration, comparing it with StringUtil.SHA1 of the document id.
        /// </summary>
        [CreateIndex]
        public string OriginalLocationHash
        {
            get { return originalLocationHash; }
            set { originalLocationHash = value; }
        }

        public string DestinationLocation
        {
            get { return destinationLocation; }
            set { destinationLocation = value; }
        }

        public string DestinationOwner
        {
            get { return destinationOwner; }
            set { destinationOwner = value; }
        }

        public string DestinationId
        {
            get { return destinationId; }
            set { destinationId = value; }
        }

        public string SourceId
        {
            get { return sourceId; }
            set { sourceId = value; }
        }

        public string MimeType
        {
            get { return mimeType; }
            set { mimeType = value; }
        }

        public DateTime Timestamp
        {
            get { return timestamp; }
            set { timestamp = value; }
        }

        [PrimaryKey(true, true, false)]
        public override string Id
        {
            get { return id; }
            set { id = value; }
        }
        #endregion Properties

        #region Constructors



        public InternalDocumentRecord() : base()
        {
        }

        public InternalDocumentRecord(Configuration configuration, string userId) : base(configuration, userId)
        { }
        #endregion Constructors

        /// <summary>
        /// Returns the newest stored record for this user whose source id matches documentId. It
        /// returns null when documentId is null or empty, when RecordDocumentIds is off, or when
        /// nothing matches. Every non-null result is logged at trace level before it is returned.
        /// </summary>
        public static InternalDocumentRecord TryFindExistingMigratedDocument(Configuration configuration, string userId, string documentId)
        {
            //No document id => No match possible
            if (!string.IsNullOrEmpty(documentId) && configuration.RecordDocumentIds)
            {
                InternalDocumentRecord match = null;
                List<DbConstraint> constraints = null;

                // Google Apps migrations match the SHA1 hash of the id together with the
                // lowercased owner. Other platforms match the lowercased SourceId and the owner
                // exactly as passed, under a BINARY collating sequence.
                if (configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration)
                {
                    // A format string with a single placeholder yields documentId itself, so the
                    // hash is taken over the raw id text with its case unchanged.
                    string originalLocationHash = StringUtil.SHA1(string.Format("{0}", documentId));
                    constraints = new List<DbConstraint>() {
                            new DbConstraint(){
                                Name = "OriginalLocationHash",
                                Value =   originalLocationHash
                            },
                        new DbConstraint(){
                                Name = "DataOwner",
                                Value =   userId.ToLower()
                            }
                        };
                }
                else
                {
                    constraints = new List<DbConstraint>() {
                            new DbConstraint(){
                                // In this branch documentId is lowercased but userId keeps its
                                // case, which is the reverse of the Google branch.
                                Name = "SourceId",
                                Value =   documentId.ToLower()
                            },
                        new DbConstraint(){
                                Name = "DataOwner",
                                Value =   userId,
                                 CollatingSequence= "BINARY"
                            }
                        };
                }

                // Multi-server runs read InternalDocumentRecord through an accessor created with
                // flags true, true. Single-server runs read InternalDocumentRecordPersistent with
                // true, false. Because the persistent type derives from this one, match can hold a
                // result from either branch.
                if (configuration.MultiServerMigration)
                {
                    List<InternalDocumentRecord> potentialMatches = DbAccessFactory.Create(configuration, typeof(InternalDocumentRecord)
                        , userId, true, true).GetObjects<InternalDocumentRecord>(constraints);

                    if (potentialMatches != null && potentialMatches.Count > 0)
                    {
                        // OrderBy is stable, so among records with equal Timestamp the one the
                        // query returned last wins. For example, timestamps 10:00, 12:00 and 11:00
                        // select the 12:00 record.
                        match = potentialMatches.OrderBy(o => o.Timestamp).Last();
                    }
                }
                else
                {
                    List<InternalDocumentRecordPersistent> potentialMatches = DbAccessFactory.Create(configuration, typeof(InternalDocumentRecordPersistent)
                                        , userId, true, false).GetObjects<InternalDocumentRecordPersistent>(constraints);

                    if (potentialMatches != null && potentialMatches.Count > 0)
                    {
                        match = potentialMatches.OrderBy(o => o.Timestamp).Last();
                    }
                }



                if (match != null)
                {
                    logger.Trace("Skipping because the document is already migrated based on source id. DocumentId={0}, Document Original Location= {1}, Document Destination Location={2} ", documentId, match.OriginalLocation, match.DestinationLocation);
                    return match;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the newest record of this user whose OriginalLocation, cut at the first '?',
        /// equals one of baseOriginalLocations ignoring case. It returns null when
        /// RecordDocumentIds is off, when the list is null or empty, when nothing matches, or when
        /// any exception is thrown.
        /// </summary>
        public static InternalDocumentRecord TryFindExistingMigratedDocumentByNameAndBaseOriginalLocation(Configuration configuration, string userId, string fileName, List<string> baseOriginalLocations)
        {
            try
            {
                // The null-coalesce keeps this trace call working when baseOriginalLocations is
                // null.
                logger.Trace("Trying to find document by name {0} and base Original Location {1}", fileName, string.Join(", ", baseOriginalLocations ?? Enumerable.Empty<string>()));

                if (configuration.RecordDocumentIds && baseOriginalLocations != null && baseOriginalLocations.Any())
                {


                    // Select is lazy, so the lowercasing runs again for every candidate tested
                    // below. The OrdinalIgnoreCase comparison would ignore case on its own.
                    IEnumerable<string> normalizedOriginalLocations = baseOriginalLocations.Select(o => o.ToLower());


                    InternalDocumentRecord match = null;
                    // Only the owner is filtered in the database, so every record of this user is
                    // loaded and the location test runs in memory.
                    List<DbConstraint> constraints = new List<DbConstraint>()
                    {
                        new DbConstraint(){
                                    Name = "DataOwner",
                                    Value =   userId,
                                     CollatingSequence= "BINARY"
                                }
                    };

                    if (configuration.MultiServerMigration)
                    {
                        List<InternalDocumentRecord> potentialMatches = DbAccessFactory.Create(configuration, typeof(InternalDocumentRecord)
                            , userId, true, true).GetObjects<InternalDocumentRecord>(constraints);

                        if (potentialMatches != null && potentialMatches.Count > 0)
                        {
                            match = potentialMatches.OrderBy(o => o.Timestamp).LastOrDefault(o => (!string.IsNullOrEmpty(o.OriginalLocation) && normalizedOriginalLocations.Contains(o.OriginalLocation.Split('?')[0], StringComparer.OrdinalIgnoreCase)));
                        }
                    }
                    else
                    {
                        List<InternalDocumentRecordPersistent> potentialMatches = DbAccessFactory.Create(configuration, typeof(InternalDocumentRecordPersistent)
                                            , userId, true, false).GetObjects<InternalDocumentRecordPersistent>(constraints);

                        if (potentialMatches != null && potentialMatches.Count > 0)
                        {
                            // Same newest-match selection as the multi-server branch, applied to
                            // the persistent record type.
                            match = potentialMatches.OrderBy(o => o.Timestamp).LastOrDefault(o => !string.IsNullOrEmpty(o.OriginalLocation) && normalizedOriginalLocations.Contains(o.OriginalLocation.Split('?')[0], StringComparer.OrdinalIgnoreCase));
                        }
                    }

                    if (match != null)
                    {
                        logger.Trace("Found document by base path and name. Name = {0} BaseOriginalLocations={1}, Document Original Location= {2}, Document Destination Location={3} "
                            , fileName, string.Join(", ", baseOriginalLocations), match.OriginalLocation, match.DestinationLocation);
                        return match;
                    }

                    logger.Trace("Document NOT FOUND based on name {0} and base Original Location {1}", fileName, string.Join(", ", baseOriginalLocations));
                    return null;
                }
                else
                {
                    return null;

                }
            }
            catch (Exception ex)
            {
                // Errors are logged and turned into null, so callers cannot tell a failed search
                // from no match.
                logger.Error(ex, "An error occurred while searching for a document by name and base path. Name={0} BaseOriginalLocations={1} UserId={2}", fileName, string.Join(", ", baseOriginalLocations), userId);
                return null;
            }


        }
    }
}
