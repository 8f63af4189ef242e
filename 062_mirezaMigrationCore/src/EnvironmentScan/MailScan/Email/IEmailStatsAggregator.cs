using System.Collections.Generic;
using MelveVia.Grpc.Common.Models;

namespace mireza.Migration.Core.EnvironmentScan.MailScan.Email
{
	/// <summary>
	/// Collects the e-mail statistics of the scanned users.
	/// </summary>
	public interface IEmailStatsAggregator : IUserErrorTracker
	{
		void Append(ItemToScan user, IEnumerable<EmailScanItem> items);

		void TrackError(ItemToScan item, string errorMessage, bool userLevelError);
	}
}
