/*
 * Plain data holder for a site: each field has a get and set pair with no validation.
 * SetPermissions keeps the given list itself, so later changes the caller makes to that list show
 * through GetPermissions.
 */
using mireza.Migration.Core;
using System;
using System.Collections.Generic;

/// <summary>
/// Data of a site to migrate
/// </summary>
internal sealed class SiteRecord
{
	private string _title;
	private string _description;
	private WebTransport _folder;
	private string _path;
	private List<AclItem> _permissions;
	/// <summary>
	/// Holds Guid.Empty until SetIdentifier is called.
	/// </summary>
	private Guid _identifier;
	/// <summary>
	/// Defaults to 0 until SetPriority is called.
	/// </summary>
	private int _priority;

	public SiteRecord()
	{
	}

	public string GetTitle()
	{
		return this._title;
	}

	public void SetTitle(string title)
	{
		this._title = title;
	}

	public string GetDescription()
	{
		return this._description;
	}

	public void SetDescription(string description)
	{
		this._description = description;
	}

	public WebTransport GetFolder()
	{
		return this._folder;
	}

	public void SetFolder(WebTransport folder)
	{
		this._folder = folder;
	}

	public string GetPath()
	{
		return this._path;
	}

	public void SetPath(string path)
	{
		this._path = path;
	}

	public List<AclItem> GetPermissions()
	{
		return this._permissions;
	}

	public void SetPermissions(List<AclItem> permissions)
	{
		this._permissions = permissions;
	}

	public Guid GetIdentifier()
	{
		return this._identifier;
	}

	public void SetIdentifier(Guid identifier)
	{
		this._identifier = identifier;
	}

	public int GetPriority()
	{
		return this._priority;
	}

	public void SetPriority(int priority)
	{
		this._priority = priority;
	}
}
