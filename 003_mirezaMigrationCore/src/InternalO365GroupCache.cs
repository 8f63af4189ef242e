/*
 * Caches a tenant id, a user-to-value map and a set of user-owned object keys, one record per
 * cache name. The id is the name followed by the class name, so "Tenant" gives
 * "TenantInternalO365GroupCache". Load and Save create the database accessor if none exists yet.
 * Load reads the record under the empty-GUID id rather than _id.
 */
using System;
using System.Collections.Generic;
using mireza.Common;

namespace mireza.Migration.Core
{
  public class InternalO365GroupCache : InternalBase
  {
    private Dictionary<string, string> _users = new Dictionary<string, string>();
    private HashSet<string> _userOwnedObjects = new HashSet<string>();
    private string _tenantId = string.Empty;
    public InternalO365GroupCache(Configuration configuration, string name)
      : base(configuration, string.Concat(name, nameof(InternalO365GroupCache)))
    {
      _id = name + nameof(InternalO365GroupCache);
    }

    public Dictionary<string, string> Users { get { return _users; } set { _users=value; } }

    public HashSet<string> UserOwnedObjects { get { return _userOwnedObjects; } set { _userOwnedObjects=value; } }

    public string TenantId { get { return _tenantId; } set { _tenantId = value; } }

    public virtual bool Load()
    {
      if (_dbAccess == null) CreateDbAccessors(this.UserId);
      return _dbAccess.Load(this, Guid.Empty.ToString());
    }

    public override bool Save()
    {
      if (_dbAccess == null) CreateDbAccessors(this.UserId);
      return _dbAccess.Save(this);
    }

    public void Clear()
    {
      // Without an accessor there is nothing to clear, so calling Clear before any Load or Save
      // does nothing.
      if(_dbAccess != null)
      _dbAccess.Clear();
    }
  }
}
