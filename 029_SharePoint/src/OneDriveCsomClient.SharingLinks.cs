using System;
using System.Collections.Generic;
using System.Linq;
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common;
using Newtonsoft.Json.Linq;
using SharingLinkKind = mireza.Migration.Core.SharingLinkKind;

internal sealed partial class OneDriveCsomClient
{
	/// <summary>
	/// The sharing links of the item that are already on the target: the item's sharing
	/// information is read once (GetSharingInformation with its links), and every wanted link whose
	/// kind is among them is returned. A failed read is logged and returns none, so every link is
	/// then applied.
	/// </summary>
	private void GetSharingLinks(string siteUrl, Guid listId, Guid listItemId, List<AclItem> sharingLinks,
		out List<AclItem> existingLinks, IOneDriveRest request)
	{
		existingLinks = new List<AclItem>();
		if (request == null || sharingLinks == null || sharingLinks.Count == 0) return;

		var kinds = new HashSet<SharingLinkKind>();
		try
		{
			var url = string.Format("{0}/_api/web/lists/GetById('{1}')/GetItemByUniqueId('{2}')/GetSharingInformation?$expand=permissionsInformation",
				siteUrl, listId, listItemId);
			var response = request.PostRequest(url, "{}");
			if (string.IsNullOrEmpty(response)) return;

			var root = JObject.Parse(response);
			var links = root.SelectTokens("$..links").FirstOrDefault();
			var items = links?["results"] as JArray ?? links as JArray;
			foreach (var link in items ?? new JArray())
			{
				var details = link["linkDetails"] ?? link;
				var kind = details.Value<int?>("LinkKind") ?? details.Value<int?>("linkKind");
				var url2 = details.Value<string>("Url") ?? details.Value<string>("url");
				if (kind.HasValue && !string.IsNullOrEmpty(url2)) kinds.Add((SharingLinkKind)kind.Value);
			}
		}
		catch (Exception ex)
		{
			logger2.Warn(ex, "GetSharingLinks:: could not read the sharing links of item {0} on list {1}", listItemId, listId);
			return;
		}

		existingLinks.AddRange(sharingLinks.Where(acl => kinds.Contains(OneDriveHelper.ResolveLinkKind(acl.Scope, acl.Role, acl.User))));
	}
}
