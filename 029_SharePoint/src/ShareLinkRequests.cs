/*
 * Newtonsoft.Json data shapes for a share-link request and its result. ShareRequestEnvelope wraps
 * a ShareRequest under "request", and the request carries a people picker string and a
 * ShareLinkSettings object. JsonProperty maps each property to a camelCase name. Link kind and
 * role are plain integers, and ShareLinkInfo pairs a link kind with a share Guid.
 */
using System;
using Newtonsoft.Json;

internal sealed class ShareLinkRequests
{
	public ShareLinkRequests() { }

	public sealed class ShareRequestEnvelope
	{
		[JsonProperty(PropertyName = "request")]
		public ShareRequest Request { get; set; }
	}

	public sealed class ShareRequest
	{
		[JsonProperty(PropertyName = "createLink")]
		public bool CreateLink { get; set; }
		[JsonProperty(PropertyName = "peoplePickerInput")]
		public string PeoplePickerInput { get; set; }
		[JsonProperty(PropertyName = "settings")]
		public ShareLinkSettings Settings { get; set; }
	}

	public sealed class ShareLinkSettings
	{
		[JsonProperty(PropertyName = "allowAnonymousAccess")]
		public bool AllowAnonymousAccess { get; set; }

		/// <summary>
		/// Null means no expiration. With Newtonsoft's default settings a null is written as an
		/// explicit JSON null.
		/// </summary>
		[JsonProperty(PropertyName = "expiration")]
		public DateTime? Expiration { get; set; }

		[JsonProperty(PropertyName = "linkKind")]
		public int LinkKind { get; set; }

		[JsonProperty(PropertyName = "password")]
		public string Password { get; set; }

		[JsonProperty(PropertyName = "role")]
		public int Role { get; set; }

		[JsonProperty(PropertyName = "restrictShareMembership")]
		public bool RestrictShareMembership { get; set; }

		[JsonProperty(PropertyName = "updatePassword")]
		public bool UpdatePassword { get; set; }
	}

	public sealed class ShareLinkInfo
	{
		[JsonProperty(PropertyName = "linkKind")]
		public int LinkKind { get; set; }

		[JsonProperty(PropertyName = "shareId")]
		public Guid ShareId { get; set; }
	}
}
