using Google.Cloud.Storage.V1;
using Google.Apis.Vault.v1.Data;
namespace mireza.Migration.Google.Vault
{
    using Export = global::Google.Apis.Vault.v1.Data.Export;
    /// <summary>
    /// Describles an export file available for download in Cloud Storage.
    /// </summary>
    public class VaultArchiveFileModel
    {
        /// <summary>
        /// Pairs the export with one of its storage files, so one export can appear in several
        /// models.
        /// </summary>
        private Export _export;
        private CloudStorageFile _file;

        /// <summary>
        /// Backing <seealso cref="Export"/> object.
        /// </summary>
        public Export Export
        {
            get { return _export; }
            set { _export = value; }
        }

        /// <summary>
        /// Backing <seealso cref="CloudStorageFile"/> object.
        /// </summary>
        public CloudStorageFile File
        {
            get { return _file; }
            set { _file = value; }
        }
    }
}
