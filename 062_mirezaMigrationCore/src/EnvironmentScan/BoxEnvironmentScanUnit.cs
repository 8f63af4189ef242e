/*
 * Box-specific scan unit that adds seven integer counters named after Box collaboration roles to
 * the base item fields. The validation-result constructor passes the result to the base, so the
 * limitation fields are filled there in the same way as for any scan unit.
 */
using mireza.Migration.Core.EnvironmentScan.Validation;

namespace mireza.Migration.Core.EnvironmentScan
{
    public class BoxEnvironmentScanUnit : BaseEnvironmentScanUnit
    {
        public BoxEnvironmentScanUnit()
        {
        }

        public BoxEnvironmentScanUnit(ScanItemValidationResult validationResult) : base(validationResult)
        {
        }

        /// <summary>
        /// The counters start at zero and are only changed through their setters; nothing in this
        /// class computes them.
        /// </summary>
        private int _coOwner;

        public int CoOwner
        {
            get => _coOwner;
            set => _coOwner = value;
        }

        private int _editor;

        public int Editor
        {
            get => _editor;
            set => _editor = value;
        }

        private int _viewerUploader;

        public int ViewerUploader
        {
            get => _viewerUploader;
            set => _viewerUploader = value;
        }

        private int _previewerUploader;

        public int PreviewerUploader
        {
            get => _previewerUploader;
            set => _previewerUploader = value;
        }

        private int _viewer;

        public int Viewer
        {
            get => _viewer;
            set => _viewer = value;
        }

        private int _previewer;

        public int Previewer
        {
            get => _previewer;
            set => _previewer = value;
        }

        private int _uploader;

        public int Uploader
        {
            get => _uploader;
            set => _uploader = value;
        }
    }
}
