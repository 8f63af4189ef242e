/*
 * Yahoo variant of ImapBaseExporter. It mirrors the Outlook exporter in retry count, login and
 * item exporter, but uses Yahoo's IMAP host and YahooExporterException. It hands the base a
 * DefaultSpecialFolderService instead of a provider-specific folder mapping.
 */
namespace mireza.Migration.Imap {
  using mireza.Migration.Core;
  using mireza.Migration.Core.Interfaces;
  using mireza.Migration.Core.EnvironmentScan.MailScan;
  using NLog;
  using System;

  public class YahooImapExporter : ImapBaseExporter {
    public YahooImapExporter(Configuration configuration, UserConfiguration userConfiguration, UserStatistics statistics, IImportMonitor monitor)
      : base(configuration, userConfiguration, statistics, monitor, new DefaultSpecialFolderService(), false, false) {
    }

    private static readonly Logger logger = LogManager.GetCurrentClassLogger();

    protected override string ImapHostName => "imap.mail.yahoo.com";

    protected override int MaxRetryCount => 3;
    /// <summary>
    /// Credentials come from the user configuration given to the constructor, not from the user
    /// argument; the result is whatever Chilkat's Login returns.
    /// </summary>
    protected override bool AuthenticateImap(string user) {
      return _imap.Login(_userConfiguration.ExportName, _userConfiguration.Password);
    }

    /// <summary>
    /// Wraps the message so that Yahoo failures surface as YahooExporterException.
    /// </summary>
    protected override Exception GetExporterException(string errorMessage) {
      return new YahooExporterException(errorMessage);
    }

    protected override IImapItemExporter GetItemExporter(Configuration configuration, UserConfiguration userConfiguration, string itemId, MessageType messageType) {
      return new ImapItemExporter(configuration, userConfiguration, itemId, messageType);
    }
  }
}
