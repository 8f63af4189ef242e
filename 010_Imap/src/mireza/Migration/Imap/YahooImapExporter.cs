/*
 * Adapts the shared IMAP export base to Yahoo Mail, supplying its host, three retries, a login
 * from the user configuration, a Yahoo-specific exception type and the generic ImapItemExporter
 * for items.
 */
using mireza.Migration.Core;
using NLog;
using System;

namespace mireza.Migration.Imap
{
    public class YahooImapExporter : ImapBaseExporter
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Each instance gets its own DefaultSpecialFolderService; both trailing false arguments go
        /// unchanged to the base constructor.
        /// </summary>
        public YahooImapExporter(Configuration configuration,
                               UserConfiguration userConfiguration,
                               UserStatistics statistics,
                               IImportMonitor monitor)
            : base(configuration, userConfiguration, statistics, monitor, new DefaultSpecialFolderService(), false, false)
        {
        }

        protected override string ImapHostName => "imap.mail.yahoo.com";

        protected override int MaxRetryCount => 3;

        protected override bool AuthenticateImap(string user)
        {
            // The user argument goes unused; credentials come only from the user configuration,
            // and Login's result is returned as is.
            return _imap.Login(_userConfiguration.ExportName, _userConfiguration.Password);
        }

        protected override Exception GetExporterException(string errorMessage)
        {
            return new YahooExporterException(errorMessage);
        }

        protected override IImapItemExporter GetItemExporter(Configuration configuration,
                                                             UserConfiguration userConfiguration,
                                                             string itemId,
                                                             MessageType messageType)
        {
            // Items get no Yahoo-specific handling; the generic exporter receives the same
            // arguments.
            return new ImapItemExporter(configuration, userConfiguration, itemId, messageType);
        }
    }
}
