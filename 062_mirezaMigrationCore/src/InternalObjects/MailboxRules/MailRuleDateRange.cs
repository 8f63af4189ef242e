/*
 * Holds the start and end of a rule's date condition. Both default to DateTimeUtility.EpochTime,
 * and MailRuleConditions writes them to the second in its hash text.
 */
using System;
using Common = mireza.Common;

namespace mireza.Migration.Core.InternalObjects.MailboxRules
{
	public class MailRuleDateRange
	{
		DateTime _StartDate = Common.DateTimeUtility.EpochTime;
		DateTime _EndDate = Common.DateTimeUtility.EpochTime;

		public MailRuleDateRange()
		{
		}

		public MailRuleDateRange(DateTime start, DateTime end)
		{
			StartDate = start;
			EndDate = end;
		}

		public DateTime StartDate { get => _StartDate; set => _StartDate = value; }
		public DateTime EndDate { get => _EndDate; set => _EndDate = value; }
	}
}
