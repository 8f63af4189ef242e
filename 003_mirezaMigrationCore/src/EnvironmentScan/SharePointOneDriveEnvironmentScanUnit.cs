/*
 * Scan unit for SharePoint and OneDrive items that adds to BaseEnvironmentScanUnit the library,
 * the inheritance setting, the checked-out flag and six counters. There is one counter per
 * permission level, from full control down to viewer. The constructor taking a
 * ScanItemValidationResult passes it to the base constructor, and the parameterless one leaves the
 * base at its defaults.
 */
using mireza.Migration.Core.EnvironmentScan.Validation;

namespace mireza.Migration.Core.EnvironmentScan
{
    public class SharePointOneDriveEnvironmentScanUnit : BaseEnvironmentScanUnit
    {
        private string _library;
        /// <summary>
        /// Free text; no set of allowed values is enforced here.
        /// </summary>
        private string _inheritance;
        private bool _isCheckedOut;

        /// <summary>
        /// Each level counter is a long that starts at zero and changes only through its property.
        /// This class keeps no total across levels, so any sum must be built by the caller.
        /// </summary>
        private long _fullControl;
        private long _design;
        private long _edit;
        private long _contribute;
        private long _read;
        private long _viewer;

        public SharePointOneDriveEnvironmentScanUnit()
        { }

        /// <summary>
        /// Only forwards the validation result; the library, flags and counters still need to be
        /// set afterwards.
        /// </summary>
        public SharePointOneDriveEnvironmentScanUnit(ScanItemValidationResult validationResult) : base(validationResult)
        {
        }


        public string Library
        {
            get { return _library; }
            set { _library = value; }
        }

        public string Inheritance
        {
            get { return _inheritance; }
            set { _inheritance = value; }
        }

        public bool IsCheckedOut
        {
            get { return _isCheckedOut; }
            set { _isCheckedOut = value; }
        }

        public long FullControl
        {
            get
            {
                return _fullControl;
            }

            set
            {
                _fullControl = value;
            }
        }

        public long Design
        {
            get
            {
                return _design;
            }

            set
            {
                _design = value;
            }
        }

        public long Edit
        {
            get
            {
                return _edit;
            }

            set
            {
                _edit = value;
            }
        }

        public long Contribute
        {
            get
            {
                return _contribute;
            }

            set
            {
                _contribute = value;
            }
        }

        public long Read
        {
            get
            {
                return _read;
            }

            set
            {
                _read = value;
            }
        }

        public long Viewer
        {
            get
            {
                return _viewer;
            }

            set
            {
                _viewer = value;
            }
        }
    }
}
