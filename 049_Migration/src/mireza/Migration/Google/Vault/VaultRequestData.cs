using mireza.Migration.Core;
using Google.Apis.Vault.v1.Data;

namespace mireza.Migration.Google.Vault
{
    /// <summary>
    /// Represents information about the current search matter and query.
    /// </summary>
    public class VaultRequestData
    {
        private string _userIdentifier;
        private string _matterId;
        private string _exportId;
        private VaultExportSearchQuery _exportQuery;
        /// <summary>
        /// Hold parameters are carried alongside the matter and export ids for the same user.
        /// </summary>
        private HoldData _holdData;

        /// <summary>
        /// User account name for which matter is being created.
        /// </summary>
        public string UserIdentifier
        {
            get { return _userIdentifier; }
            set { _userIdentifier = value; }
        }

        /// <summary>
        /// Matter Id for the active matter run for given <seealso cref="UserIdentifier"/>.
        /// </summary>
        public string MatterId
        {
            get { return _matterId; }
            set { _matterId = value; }
        }

        /// <summary>
        /// Export id for current export.
        /// </summary>
        public string ExportId
        {
            get { return _exportId; }
            set { _exportId = value; }
        }

        /// <summary>
        /// Data used in search criteria.
        /// </summary>
        public VaultExportSearchQuery ExportQuery
        {
            get { return _exportQuery; }
            set { _exportQuery = value; }
        }

        /// <summary>
        /// Vault held data parameters.
        /// </summary>
        public HoldData HoldData
        {
            get { return _holdData; }
            set { _holdData = value; }
        }
    }
}
