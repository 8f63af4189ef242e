/*
 * Converts mailbox rules in both directions between the Exchange library's types and the internal
 * mail rule model. Four methods map a library rule and its conditions, exceptions and actions to
 * internal objects, and four map internal objects back, one method for each part.
 */
using mireza.Migration.Core.InternalObjects.MailboxRules;
using Independentsoft.Exchange;

namespace mireza.Migration.ExchangeWS.MailRules
{
    public interface IMailRulesBuilder
    {
        InternalMailRule CreateInternalMailRule(Rule rule);
        MailRuleConditions CreateInternalMailRuleConditions(RuleConditions conditions);
        MailRuleExceptions CreateInternalMailRuleExceptions(RuleExceptions exceptions);
        MailRuleActions CreateInternalMailRuleActions(RuleActions actions);

        Rule CreateMailRule(InternalMailRule internalMailRule);
        RuleConditions CreateMailRuleConditions(MailRuleConditions internalConditions);
        RuleExceptions CreateMailRuleExceptions(MailRuleExceptions internalExceptions);
        RuleActions CreateMailRuleActions(MailRuleActions internalActions);
    }
}
