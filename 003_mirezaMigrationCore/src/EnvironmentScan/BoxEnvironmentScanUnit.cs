/*
 * Box scan unit that adds per-role integer fields to the base scan unit and can optionally be
 * built from a validation result.
 */
using mireza.Migration.Core.EnvironmentScan.Validation;

namespace mireza.Migration.Core.EnvironmentScan
{
    public class BoxEnvironmentScanUnit : BaseEnvironmentScanUnit
    {
        /// <summary>
        /// Leaves the base unit built by its parameterless constructor, with no validation result
        /// passed.
        /// </summary>
        public BoxEnvironmentScanUnit()
        {
        }

        public BoxEnvironmentScanUnit(ScanItemValidationResult validationResult)
            : base(validationResult)
        {
        }

        public int CoOwner { get; set; }

        public int Editor { get; set; }

        public int ViewerUploader { get; set; }

        public int PreviewerUploader { get; set; }

        public int Viewer { get; set; }

        public int Previewer { get; set; }

        public int Uploader { get; set; }
    }
}
