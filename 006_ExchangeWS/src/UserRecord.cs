/*
 * A SiteLocation whose ToString returns its own JSON serialization through Newtonsoft.Json.
 */
using Newtonsoft.Json;
using mireza.Migration.Core;

internal sealed class UserRecord : SiteLocation
{
	public UserRecord(string value, string displayName, UserType? userType = null)
		: base(value, displayName, userType)
	{
	}

	public override string ToString()
	{
		return JsonConvert.SerializeObject(this);
	}
}
