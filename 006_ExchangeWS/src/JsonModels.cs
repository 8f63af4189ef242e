/*
 * Newtonsoft.Json models for an OData verbose response about one group. DataWrapper is the root
 * holding the "d" object, and SiteGroupData carries the group's fields and metadata. Owner and
 * Users are deferred links that hold only a URI to fetch later, not the related data. JsonProperty
 * names decide the mapping, so C# names such as TypeName or IsHiddenInUi differ from their JSON
 * keys.
 */
using Newtonsoft.Json;

internal sealed class JsonModels
{
	public sealed class DeferredUri
	{
		[JsonProperty("uri")]
		public string Uri { get; set; }
	}

	public sealed class OwnerReference
	{
		[JsonProperty("__deferred")]
		public UriContainer Deferred { get; set; }
	}

	public sealed class MetadataInfo
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("uri")]
		public string Uri { get; set; }

		[JsonProperty("type")]
		public string TypeName { get; set; }
	}

	public sealed class DataWrapper
	{
		[JsonProperty("d")]
		public SiteGroupData Data { get; set; }
	}

	public sealed class UriContainer
	{
		[JsonProperty("uri")]
		public string Uri { get; set; }
	}

	public sealed class SiteGroupData
	{
		[JsonProperty("__metadata")]
		public MetadataInfo Metadata { get; set; }

		[JsonProperty("Owner")]
		public OwnerReference Owner { get; set; }

		[JsonProperty("Users")]
		public UsersReference Users { get; set; }

		/// <summary>
		/// Bound as int, so a non-numeric Id in the JSON makes deserialization fail.
		/// </summary>
		[JsonProperty("Id")]
		public int Id { get; set; }

		[JsonProperty("IsHiddenInUI")]
		public bool IsHiddenInUi { get; set; }

		[JsonProperty("LoginName")]
		public string LoginName { get; set; }

		[JsonProperty("Title")]
		public string Title { get; set; }

		[JsonProperty("PrincipalType")]
		public int PrincipalType { get; set; }

		[JsonProperty("AllowMembersEditMembership")]
		public bool AllowMembersEditMembership { get; set; }

		[JsonProperty("AllowRequestToJoinLeave")]
		public bool AllowRequestToJoinLeave { get; set; }

		[JsonProperty("AutoAcceptRequestToJoinLeave")]
		public bool AutoAcceptRequestToJoinLeave { get; set; }

		[JsonProperty("Description")]
		public string Description { get; set; }

		[JsonProperty("OnlyAllowMembersViewMembership")]
		public bool OnlyAllowMembersViewMembership { get; set; }

		[JsonProperty("OwnerTitle")]
		public string OwnerTitle { get; set; }

		/// <summary>
		/// Typed as object so any JSON value, including null or a nested object, deserializes here
		/// without a type error.
		/// </summary>
		[JsonProperty("RequestToJoinLeaveEmailSetting")]
		public object RequestToJoinLeaveEmailSetting { get; set; }
	}

	public sealed class UsersReference
	{
		[JsonProperty("__deferred")]
		public DeferredUri Deferred { get; set; }
	}
}
