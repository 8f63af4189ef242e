using mireza.Migration.Core;

namespace mireza.Migration.ExchangeWS.Export
{
    /// <summary>
    /// Exchange mailbox rules exporter
    /// </summary>
    public interface IExchangeMailboxRulesExporter
    {
        /// <summary>
        /// Process mailbox rules
        /// </summary>
        /// <param name="statistics">Statistics</param>
        void ProcessMailboxRules(IUserStatistics statistics);
    }
}
