/*
 * Persisted record for one item found by an environment scan: its name, owner, size, parent, path,
 * depth, MIME type, folder and external-sharing flags, and dates, plus limitation text. The
 * constructor that takes a validation result fills Limitations and LimitationsReason from it and
 * sets IsLimited; the parameterless one leaves empty limitation strings. The configuration-and-id
 * constructor binds the record to storage through InternalBase. InternalId, not Id, is the primary
 * key, so several rows may share an Id.
 */
using System;

using mireza.Common;
using mireza.Migration.Core.EnvironmentScan.Validation;

using MelveVia.Grpc.Common.Models;

namespace mireza.Migration.Core.EnvironmentScan
{
    public class BaseEnvironmentScanUnit : InternalBase
    {
        public BaseEnvironmentScanUnit()
        {
            // Limitation texts start as empty strings rather than null, and IsLimited stays false.
            Limitations = string.Empty;
            LimitationsReason = string.Empty;
        }

        public BaseEnvironmentScanUnit(ScanItemValidationResult validationResult)
        {
            // A null result throws before any field is set.
            if (validationResult == null)
            {
                throw new ArgumentNullException(nameof(validationResult));
            }

            Limitations = validationResult.BuildLimitations();
            LimitationsReason = validationResult.BuildLimitationsReason();
            // IsLimited is the inverse of IsValid, so an invalid result marks the item limited
            // alongside its built reason texts.
            IsLimited = !validationResult.IsValid;
        }

        /// <summary>
        /// This constructor creates a new InternalBase
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="id"></param>
        public BaseEnvironmentScanUnit(Configuration configuration, string id) : base(configuration, id)
        {
        }

        private string _Name;

        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }

        private string _Owner;

        public string Owner
        {
            get
            {
                return _Owner;
            }
            set
            {
                _Owner = value;
            }
        }

        /// <summary>
        /// Kept as a long so sizes above the int range fit.
        /// </summary>
        private long _Size;

        public long Size
        {
            get
            {
                return _Size;
            }
            set
            {
                _Size = value;
            }
        }

        private string _ParentId;

        public string ParentId
        {
            get
            {
                return _ParentId;
            }
            set
            {
                _ParentId = value;
            }
        }

        private string _Path;

        public string Path
        {
            get
            {
                return _Path;
            }
            set
            {
                _Path = value;
            }
        }

        private string _MimeType;

        public string MimeType
        {
            get
            {
                return _MimeType;
            }
            set
            {
                _MimeType = value;
            }
        }

        private bool _IsFolder;

        public bool IsFolder
        {
            get
            {
                return _IsFolder;
            }
            set
            {
                _IsFolder = value;
            }
        }

        private bool _SharedExternally;

        public bool SharedExternally
        {
            get
            {
                return _SharedExternally;
            }
            set
            {
                _SharedExternally = value;
            }
        }

        /// <summary>
        /// Filled by the caller; nothing in this class derives it from Path.
        /// </summary>
        private int _PathDepth;

        public int PathDepth
        {
            get
            {
                return _PathDepth;
            }
            set
            {
                _PathDepth = value;
            }
        }

        /// <summary>
        /// Built by ScanItemValidationResult.BuildLimitations when constructed from a result,
        /// otherwise empty until set.
        /// </summary>
        private string _Limitations;

        public string Limitations
        {
            get
            {
                return _Limitations;
            }
            set
            {
                _Limitations = value;
            }
        }

        private string _LimitationsReason;

        public string LimitationsReason
        {
            get
            {
                return _LimitationsReason;
            }
            set
            {
                _LimitationsReason = value;
            }
        }


        /// <summary>
        /// Set only through the setter or the validation-result constructor; it defaults to false.
        /// </summary>
        private bool _IsLimited;

        public bool IsLimited
        {
            get
            {
                return _IsLimited;
            }
            set
            {
                _IsLimited = value;
            }
        }

        /// <summary>
        /// This is the PK. Some items may have the same id () so we need to be 
        /// able to distiguish each descreet item, hence we use a GUID and not the Identifier
        /// </summary>
        [PrimaryKey(true, false, false)]
        public string InternalId { get; set; }

        /// <summary>
        /// This is the Identifier for an item and should be unique for that object type
        /// </summary>
        public override string Id { get; set; }


        /// <summary>
        /// Unless assigned, the dates hold DateTime.MinValue.
        /// </summary>
        private DateTime _DateCreated;

        public DateTime DateCreated
        {
            get
            {
                return _DateCreated;
            }
            set
            {
                _DateCreated = value;
            }
        }

        private DateTime _DateModified;

        public DateTime DateModified
        {
            get
            {
                return _DateModified;
            }
            set
            {
                _DateModified = value;
            }
        }
    }
}
