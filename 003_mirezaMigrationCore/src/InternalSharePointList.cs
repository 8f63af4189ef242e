/*
 * Plain data holder for one SharePoint list: id, title, base type and template, default view URL,
 * visibility, item count, hash, created and modified times, versioning flag and role assignments.
 * It has no base class and no persistence logic of its own. Every field starts at its type
 * default, so the strings and the role assignment list are null until set, unlike the item class.
 */
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core
{
  public class InternalSharePointList
  {
    private string _defaultViewUrl;
    private Guid _id;
    private string _title;
    private string _baseType;
    private bool _hidden;
    private int _itemCount;
    private string _hash;
    private DateTime _created;
    private DateTime _modified;
    private List<SharePointRoleAssignment> _roleAssignments;
    private int _baseTemplate;
    private bool _enableVersioning;

    public InternalSharePointList()
    {
    }

    public string DefaultViewUrl { get => _defaultViewUrl; set => _defaultViewUrl = value; }
    /// <summary>
    /// Guid.Empty until an id is assigned.
    /// </summary>
    public Guid Id { get => _id; set => _id = value; }
    public string Title { get => _title; set => _title = value; }
    public string BaseType { get => _baseType; set => _baseType = value; }
    public bool Hidden { get => _hidden; set => _hidden = value; }
    public int ItemCount { get => _itemCount; set => _itemCount = value; }
    public string Hash { get => _hash; set => _hash = value; }
    public DateTime Created { get => _created; set => _created = value; }
    public DateTime Modified { get => _modified; set => _modified = value; }
    /// <summary>
    /// Null until assigned, so callers must check before enumerating.
    /// </summary>
    public List<SharePointRoleAssignment> SharePointRoleAssignment { get => _roleAssignments; set => _roleAssignments = value; }
    public int BaseTemplate { get => _baseTemplate; set => _baseTemplate = value; }
    public bool EnableVersioning { get => _enableVersioning; set => _enableVersioning = value; }
  }
}
