/*
 * Caches whether the user is a global administrator and that administrator's email, one record per
 * cache name. The id is the empty-GUID string, the same id Load reads. Load and Save create the
 * accessor on first use, and Clear does nothing without one.
 */
using System;
using mireza.Common;

namespace mireza.Migration.Core
{
  public class InternalSharePointCache : InternalBase
  {
    /// <summary>
    /// Starts null until set.
    /// </summary>
    private string _gaEmail;
    private bool _isGA;
    public InternalSharePointCache(Configuration configuration, string name)
      : base(configuration, string.Concat(name, nameof(InternalSharePointCache)))
    {
      _id = Guid.Empty.ToString();
    }

    public string GlobalAdministratorEmail { get { return _gaEmail; } set { _gaEmail = value; } }

    public bool IsGlobalAdministrator { get { return _isGA; } set { _isGA = value; } }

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
      if(_dbAccess != null)
      _dbAccess.Clear();
    }
  }
}
