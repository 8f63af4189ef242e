/*
 * Exports mail from Outlook's consumer IMAP service by supplying ImapBaseExporter with a fixed
 * host, Outlook's special folder names, three retries and OutlookExporterException. Login uses the
 * export name and password from the user configuration, so both must be set before the exporter
 * connects.
 */
using Chilkat;
using mireza.Migration.Core;
using Exception = System.Exception;

namespace mireza.Migration.Imap
{
    /// <summary>
    /// Service for exporting IMAP folders and messages using Chilkat's IMAP API
    /// </summary>
    /// <remarks>
    /// Is a disposable object for cleaning up the IMAP connection
    /// </remarks>
    public class OutlookImapExporter : ImapBaseExporter
    {
        #region Constructor
        public OutlookImapExporter(Configuration configuration,
            UserConfiguration userConfiguration,
            UserStatistics statistics,
            IImportMonitor monitor)
            : base(configuration, userConfiguration, statistics, monitor,
                new OutlookSpecialFolders()
                , false, false)
        {
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// This is the same host name the generic discovery creator uses for Outlook scans.
        /// </summary>
        protected override string ImapHostName => "imap-mail.outlook.com";

        protected override bool AuthenticateImap(string user)
        {
            return _imap.Login(_userConfiguration.ExportName, _userConfiguration.Password);
        }


        protected override int MaxRetryCount => 3;

        protected override Exception GetExporterException(string errorMessage)
        {
            return new OutlookExporterException(errorMessage);
        }


        protected override IImapItemExporter GetItemExporter(Configuration configuration, UserConfiguration userConfiguration, string itemId, MessageType messageType)
        {
            return new ImapItemExporter(configuration, userConfiguration, itemId, messageType);
        }
        #endregion
    }
}
