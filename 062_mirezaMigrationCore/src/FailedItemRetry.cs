/*
 * Stored record of a failed item that can be retried. It holds the item's message type, the export
 * platform, the user export name, a map of source ids, and the item id, which serves as the
 * primary key. FailedItemManager fills it through the parameterless constructor and an object
 * initializer.
 */
using System.Collections.Generic;
using mireza.Common;
using MelveVia.Grpc.Common.Models;

namespace mireza.Migration.Core
{
    public class FailedItemRetry : InternalBase, IFailedItem
    {
        #region Fields

        private MessageType migrationItemType;

        private MigrationPlatformExport migrationPlatformExport;

        private string userExportName;

        /// <summary>
        /// Element source ids, depend on the item type of failed item
        /// </summary>
        private Dictionary<string, string> sourceIds = new Dictionary<string, string>();

        private string itemId;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Hands configuration and userId to InternalBase.
        /// </summary>
        public FailedItemRetry(Configuration configuration, string userId) : base(configuration, userId)
        { }

        public FailedItemRetry()
        {
        }
        #endregion Constructors

        public MessageType MigrationItemType
        {
            get
            {
                return migrationItemType;
            }

            set
            {
                migrationItemType = value;
            }
        }

        public MigrationPlatformExport MigrationPlatformExport
        {
            get
            {
                return migrationPlatformExport;
            }

            set
            {
                migrationPlatformExport = value;
            }
        }

        public string UserExportName
        {
            get
            {
                return userExportName;
            }

            set
            {
                userExportName = value;
            }
        }

        /// <summary>
        /// Starts as an empty dictionary, but the setter accepts any value, including null.
        /// </summary>
        public Dictionary<string, string> SourceIds
        {
            get
            {
                return sourceIds;
            }

            set
            {
                sourceIds = value;
            }
        }

        /// <summary>
        /// Overrides the base Id with this class's own field, so the primary key attribute applies
        /// to the item id.
        /// </summary>
        [PrimaryKey(true, false, false)]
        public override string Id
        {
            get => itemId;
            set => itemId = value;
        }
    }
}
