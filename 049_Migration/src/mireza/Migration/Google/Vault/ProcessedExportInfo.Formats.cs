using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Google.Vault
{
    /// <summary>
    /// The rows of the old and new mail export formats (results and error files) and the Drive
    /// upload count.
    /// </summary>
    public partial class ProcessedExportInfo
    {
        /// <summary>Rows of an old-format results.csv.</summary>
        public List<OldExportCSVResult> OldCSVResults { get; set; } = new List<OldExportCSVResult>();

        /// <summary>Rows of an old-format errors.csv.</summary>
        public List<ExportCSVError> OldErrors { get; set; } = new List<ExportCSVError>();

        /// <summary>Rows of a new-format results file.</summary>
        public List<NewExportCSVResult> NewCSVResults { get; set; } = new List<NewExportCSVResult>();

        /// <summary>Error tree of a new-format errors file; null until one is read.</summary>
        public Errors NewErrors { get; set; }

        /// <summary>Sum of the Drive result rows' counts (not filtered by account); a null list gives zero.</summary>
        private int GetDriveUploadCount()
        {
            return DriveCSVResults?.Sum(r => r.Count) ?? 0;
        }
    }
}
