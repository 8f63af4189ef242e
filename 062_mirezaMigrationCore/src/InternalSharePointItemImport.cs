/*
 * Describes one SharePoint item in an import: its hash, target list and list-item ids, path, size,
 * depth, ACLs, versions and original location, plus a FailedItemRetry slot that fulfils
 * IFailedItemRetry. Equals decides when two import records stand for the same item, using a rule
 * that depends on Depth. ToString gives a JSON dump of the whole record. Everything else is a
 * plain stored value.
 */
using System.Collections.Generic;
using System;
using mireza.Common;
using Newtonsoft.Json;

namespace mireza.Migration.Core
{
    public class InternalSharePointItemImport : InternalBase, IFailedItemRetry
    {
        /// <summary>
        /// Backing field for the UserId override; this class stores its own user id instead of
        /// using InternalBase's.
        /// </summary>
        private string _userId;
        private string _hash = string.Empty;
        private int _listItemId;
        private string _path = string.Empty;
        private long _size;
        private bool _isNewItem;
        private string _documentOriginalLocation = string.Empty;
        private string _parentId = string.Empty;
        private int _depth;
        private bool _isOriginalLocation;
        private Guid _listUniqueId = Guid.Empty;
        private List<AclItem> _aclList = new List<AclItem>();
        private string _listItemUniqueId = string.Empty;
        private string _documentOriginalUriLocation = string.Empty;
        private string _name = string.Empty;
        /// <summary>
        /// Defaults to true, so a new record counts toward item statistics unless a caller turns
        /// this off.
        /// </summary>
        private bool _incrementItemStats = true;
        private string _description = string.Empty;
        private string _title = string.Empty;
        private List<FileVersionImport> _versions = new List<FileVersionImport>();
        private FailedItemRetry _failedItemRetry;

        public InternalSharePointItemImport() : base()
        {

        }

        public InternalSharePointItemImport(Configuration configuration, string userId) : base(configuration, userId, null)
        {
        }

        [CreateIndex(false)]
        public override string UserId { get { return _userId; } set { _userId = value; } }

        [AllowNull(true)]
        public string Hash { get { return _hash; } set { _hash = value; } }

        [AllowNull(true)]
        public int ListItemId { get{ return _listItemId; } set { _listItemId = value; } }

        [LongText(true)]
        [AllowNull(true)]
        public string Path { get { return _path; } set { _path = value; } }

        public long Size { get { return _size; } set { _size = value; } }

        public bool IsNewItem { get { return _isNewItem; } set { _isNewItem = value; } }

        [CreateIndex(true)]
        public string DocumentOriginalLocation { get { return _documentOriginalLocation; } set { _documentOriginalLocation = value; } }

        [AllowNull(true)]
        public string ParentId { get{ return _parentId; } set { _parentId = value; } }

        public int Depth { get { return _depth; } set { _depth = value; } }

        public bool IsOriginalLocation { get { return _isOriginalLocation; } set { _isOriginalLocation = value; } }

        public Guid ListUniqueId { get{ return _listUniqueId; } set { _listUniqueId = value; } }

        public List<AclItem> AclList { get{ return _aclList; } set { _aclList = value; } }

        public string ListItemUniqueId { get { return _listItemUniqueId; } set { _listItemUniqueId = value; } }

        public string DocumentOriginalUriLocation { get { return _documentOriginalUriLocation; } set { _documentOriginalUriLocation = value; } }

        public string Name { get { return _name; } set { _name = value; } }

        public bool IncrementItemStats { get { return _incrementItemStats; } set { _incrementItemStats = value; } }

        public string Description { get { return _description; } set { _description = value; } }

        public string Title { get { return _title; } set { _title = value; } }

        public List<FileVersionImport> Versions { get { return _versions; } set { _versions = value; } }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Two cases apply. With equal Depth and a non-null Path, only Path is compared, ignoring
        /// case: depth 2 "Docs/a.txt" equals depth 2 "docs/A.TXT" even when their Hash or Size
        /// differ. Otherwise, Path, DocumentOriginalLocation, Hash, ListItemId and Size must all
        /// match exactly.
        /// </summary>
        public override bool Equals(object obj)
        {
            InternalSharePointItemImport x = obj as InternalSharePointItemImport;

            // Covers both null and objects of another type, since the as-cast gives null for
            // either.
            if(x == null)
            {
                return false;
            }

            if (Depth == x.Depth)
            {
                if (Path != null)
                {
                    return Path.Equals(x.Path, StringComparison.OrdinalIgnoreCase);
                }
            }

            // Reached when the depths differ or Path is null. Depth is not part of this
            // comparison, so records at depths 1 and 2 whose five fields match still count as
            // equal.
            return (Path == x.Path) && (DocumentOriginalLocation == x.DocumentOriginalLocation) &&
                (Hash == x.Hash) && (ListItemId == x.ListItemId) && (Size == x.Size);
        }

        /// <summary>
        /// Satisfies IFailedItemRetry. It has no initialiser, so it is null until a retry record is
        /// assigned.
        /// </summary>
        public FailedItemRetry FailedItemRetry { get { return _failedItemRetry; } set { _failedItemRetry = value; } }
    }
}
