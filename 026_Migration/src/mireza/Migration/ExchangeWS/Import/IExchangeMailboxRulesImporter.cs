/*
 * Defines mailbox rule import, which takes a list of rule identifiers.
 */
using System.Collections.Generic;

namespace mireza.Migration.ExchangeWS.Import
{
    public interface IExchangeMailboxRulesImporter
    {
        void ImportMailboxRules(List<string> mailboxRulesIds);
    }
}
