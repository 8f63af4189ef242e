/*
 * Builds the user-facing text for file data volume caps that are nearing, reporting or exceeding
 * their limit. Each method inserts limit and usage strings that the caller has already formatted
 * into fixed sentences. Methods with a trial flag append the shared trial notice when the flag is
 * set.
 */
namespace PoweredBy.Common.Models.VolumeCap;

public static class VolumeCapMessages
{
	/// <summary>
	/// Message that will display in volume cap exceeded state
	/// </summary>
	public const string VOLUME_DATA_EXCEEDED_MESSAGE = "File data limit exceeded";

	/// <summary>
	/// Additional to domain volume usage exceeded message
	/// </summary>
	public const string YOU_USING_TRIAL_VERSION_MESSAGE = "You are using a trial version of ZenroVo. This means you are limited to 2 users with a 1 GB file data volume limit for your domain. To remove these limits please purchase a full license.";

	/// <summary>
	/// Email for provide support message
	/// </summary>
	public const string SALES_EMAIL_ADDRESS = "sales@company.example";

	/// <summary>
	/// Provide message for situation when migration could not start because domain-user info retrieved limit is about to expired
	/// </summary>
	public static string UnableStartMigrationMessage(string limit)
	{
		// For example, limit "10 GB" yields "The domain-user volume limit about to reach: 10 GB."
		// followed by the support instruction.
		return "The domain-user volume limit about to reach: " + limit + ". Pass this message to your support. They should request more volume capacity for domain to proceed with migration.";
	}

	public static string LimitRemainingMessage(string leftVolume, string limit, bool trial)
	{
		var message = $"Migrating file data size {leftVolume} out of {limit}.";
		if (trial)
		{
			message += YOU_USING_TRIAL_VERSION_MESSAGE;
		}
		return message;
	}

	public static string LimitOverMigrationWillAbortedMessage(string limit, bool trial)
	{
		var message = "File data limit of " + limit + " is exceeded. Migration will be aborted. ";
		if (trial)
		{
			message += YOU_USING_TRIAL_VERSION_MESSAGE;
		}
		return message;
	}

	/// <summary>
	/// Returns only a fragment, such as "512 MB out of 1 GB.", and the caller supplies the
	/// surrounding wording.
	/// </summary>
	public static string DomainVolumeRemainingStateMessage(string leftVolume, string limit)
	{
		return $"{leftVolume} out of {limit}.";
	}

	public static string VolumeExceededMessage(string limit, bool trial)
	{
		var message = "File data limit of " + limit + " has been exceeded. Migration will be aborted.";
		// Callers that are not on a trial get the line about contacting for an upgrade instead, so
		// exactly one suffix is added.
		if (trial)
		{
			message += YOU_USING_TRIAL_VERSION_MESSAGE;
		}
		else
		{
			message += "Please contact us for a full license upgrade.";
		}
		return message;
	}

	/// <summary>
	/// Item1 is the failure text and Item2 the title. Used comes before limit, so limit "1 GB" and
	/// used "900 MB" give "Data limit of 900 MB out of 1 GB has been reached."
	/// </summary>
	public static Tuple<string, string> VolumeCapExceededMessage(string limit, string used)
	{
		var failMessage = $"Data limit of {used} out of {limit} has been reached.";
		var title = $"Data limit reached";
		return new Tuple<string, string>(failMessage, title);
	}

	public static string VolumeCapProgressMessage(string limit, string used)
	{
		// The lines are joined with an HTML break tag, so the result is meant to be rendered as
		// HTML.
		const string LINE_BREAK = "<br>";

		var progressMessage =
	$"Migrating file data size {used} out of {limit}." + LINE_BREAK +
	$"You will see an error message as soon as 100% cap is reached." + LINE_BREAK +
	$"Migration will fail if your file data usage reaches the limit.";

		return progressMessage;
	}
}
