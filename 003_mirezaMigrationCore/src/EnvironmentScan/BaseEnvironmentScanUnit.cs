/*
 * Holds the metadata of one scanned item, such as a file or folder, and whether and why it is
 * limited for migration. The parameterless constructor sets the limitation texts to empty strings.
 * The validation-result constructor fills the limitation fields from that result. The
 * configuration constructor only passes its arguments to the base class. The properties are plain
 * field wrappers with no checks.
 */
using System;
using System.Linq;

using Newtonsoft.Json;
using mireza.Migration.Core.EnvironmentScan.Validation;
using mireza.Migration.Core.Logging;
using mireza.Common;

namespace mireza.Migration.Core.EnvironmentScan
{
    public class BaseEnvironmentScanUnit : InternalBase
    {
        private string _name;
        private string _owner;
        /// <summary>
        /// Size and depth start at zero until a scanner sets them.
        /// </summary>
        private long _size = 0;
        private string _parentId;
        private string _path;
        private string _mimeType;
        private bool _isFolder;
        private bool _sharedExternally;
        private int _pathDepth = 0;
        private string _limitations;
        private string _limitationsReason;
        private bool _isLimited;
        private string _internalId;

        public BaseEnvironmentScanUnit()
        {
            // Empty strings rather than null, so callers can read the limitation texts of a
            // default unit without null checks.
            Limitations = string.Empty;
            LimitationsReason = string.Empty;
        }

        /// <summary>
        /// Create a Scan Unit from a validation Result
        /// </summary>
        /// <param name="validationResult"></param>
        public BaseEnvironmentScanUnit(ScanItemValidationResult validationResult)
        {
            // Rejects null before any limitation field is built.
            if (validationResult == null)
            {
                throw new ArgumentNullException(nameof(validationResult));
            }

            Limitations = validationResult.BuildLimitations();
            LimitationsReason = validationResult.BuildLimitationsReason();
            // A unit is limited exactly when its validation fails, so a valid result leaves
            // IsLimited false.
            IsLimited = !validationResult.IsValid;
        }

        /// <summary>
        /// Unlike the other constructors, this leaves Limitations and LimitationsReason null.
        /// </summary>
        public BaseEnvironmentScanUnit(Configuration configuration, String id) : base(configuration, id)
        {
        }

        public string Name { get => _name; set => _name = value; }
        public string Owner { get => _owner; set => _owner = value; }
        public long Size { get => _size; set => _size = value; }
        public string ParentId { get => _parentId; set => _parentId = value; }
        public string Path { get => _path; set => _path = value; }
        public string MimeType { get => _mimeType; set => _mimeType = value; }
        public bool IsFolder { get => _isFolder; set => _isFolder = value; }
        public bool SharedExternally { get => _sharedExternally; set => _sharedExternally = value; }
        public int PathDepth { get => _pathDepth; set => _pathDepth = value; }
        public string Limitations { get => _limitations; set => _limitations = value; }
        public string LimitationsReason { get => _limitationsReason; set => _limitationsReason = value; }
        public bool IsLimited { get => _isLimited; set => _isLimited = value; }

        /// <summary>
        /// Internal Id of the source Data
        /// </summary>
        [PrimaryKey(isNullable: true, isAutoincrement: false, isUnique: false)]
        public string InternalId { get => _internalId; set => _internalId = value; }

        /// <summary>
        /// Stores the id in the base class's _id field, so base and derived code see the same
        /// value.
        /// </summary>
        public override string Id { get => _id; set => _id = value; }
    }
}
