/*
 * Classifies a site from its server-relative url into a scope, a path depth and whether it and its
 * parent are subsites. For Team and Group users the constructor sets ManagedPath and returns at
 * once, leaving url, depth and both flags at their defaults. Otherwise the trimmed url decides the
 * scope by prefix, and the subsite thresholds differ: 3 segments for managed paths, 1 for the
 * rest.
 */
using mireza.Migration.Core;
using System;
using System.Linq;

/// <summary>
/// Location of a site, derived from its server relative url
/// </summary>
internal abstract class SiteLocation
{
	/// <summary>
	/// Kind of path a site lives under
	/// </summary>
	public enum SiteScope
	{
		Placeholder = 0,
		ManagedPath = 1,
		Root = 2
	}

	protected string siteName;

	private string _parentPath;

	public SiteLocation(string serverRelativeUrl, string name, UserType? userType)
	{
		if (userType.HasValue)
		{
			// Returns before the url is read, so a null url is fine for these types.
			if (userType.Value == UserType.Team || userType.Value == UserType.Group)
			{
				this.Type = SiteScope.ManagedPath;
				return;
			}
		}

		if (serverRelativeUrl == null)
		{
			serverRelativeUrl = string.Empty;
		}

		this.ServerRelativeUrl = serverRelativeUrl.Trim('/');
		this.Type = GetScope(this.ServerRelativeUrl);
		this.PathDepth = this.ServerRelativeUrl.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Count();

		if (this.Type == SiteScope.ManagedPath)
		{
			// For example, "sites/a/b" has depth 3, so SubSite is true, while its parent "sites/a"
			// has depth 2, so ParentSubSite is false.
			this.SubSite = this.PathDepth >= 3;
			this.ParentSubSite = this.ParentPathDepth() >= 3;
		}
		else
		{
			this.SubSite = this.PathDepth >= 1;
			this.ParentSubSite = this.ParentPathDepth() >= 1;
		}

		this.siteName = name;
	}

	public string Name
	{
		get { return this.siteName; }
	}

	public bool ParentSubSite { get; private set; }

	public int PathDepth { get; private set; }

	public string ServerRelativeUrl { get; set; }

	public string SiteUrl { get; set; }

	public bool SubSite { get; private set; }

	public SiteScope Type { get; private set; }

	public string UserImportName { get; set; }

	/// <summary>
	/// Number of path segments of the parent site
	/// </summary>
	protected int ParentPathDepth()
	{
		if (!string.IsNullOrEmpty(this.ServerRelativeUrl))
		{
			// This also stores the parent path in _parentPath as a side effect. A url with no '/'
			// gives an empty parent and a depth of 0.
			int index = this.ServerRelativeUrl.LastIndexOf('/');
			if (index != -1)
			{
				this._parentPath = this.ServerRelativeUrl.Substring(0, index);
			}
			else
			{
				this._parentPath = string.Empty;
			}

			if (this._parentPath != null)
			{
				return this._parentPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Count();
			}
		}

		return 0;
	}

	private SiteScope GetScope(string url)
	{
		// A ']' anywhere wins over the prefix test. Placeholder urls then use the root threshold
		// of 1 in the constructor.
		if (url.IndexOf(']') != -1)
		{
			return SiteScope.Placeholder;
		}

		if (url.StartsWith("sites/", StringComparison.InvariantCultureIgnoreCase) || url.StartsWith("teams/", StringComparison.InvariantCultureIgnoreCase))
		{
			return SiteScope.ManagedPath;
		}

		return SiteScope.Root;
	}
}
