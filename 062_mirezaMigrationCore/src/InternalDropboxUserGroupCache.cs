/*
 * Caches Dropbox users and groups in string-keyed dictionaries, plus an ApiLimit string, as a
 * single stored record. The name given to the constructor, with "_cache" appended, is both the
 * store key passed to InternalBase and the Id, and Load reads back by that Id. Load and Save
 * create the database accessor on first use. Clear does nothing until an accessor exists.
 */
using mireza.Common;
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    public class InternalDropboxUserGroupCache : InternalBase
    {
        #region Constructors
        public InternalDropboxUserGroupCache(Configuration configuration, string name)
            : base(configuration, (name + "_cache"))
        {
            Id = name + "_cache";
        }

        #endregion Constructors
        /// <summary>
        /// Replacing Users or Groups through a setter swaps the whole dictionary; a null value is
        /// stored as is.
        /// </summary>
        Dictionary<string, DropboxBasicUser> users = new Dictionary<string, DropboxBasicUser>();
        Dictionary<string, DropboxBasicGroup> groups = new Dictionary<string, DropboxBasicGroup>();

        public Dictionary<string, DropboxBasicUser> Users { get { return users; } set { users = value; } }
        public Dictionary<string, DropboxBasicGroup> Groups { get { return groups; } set { groups = value; } }

        string apiLimit = string.Empty;
        public string ApiLimit { get { return apiLimit; } set { apiLimit = value; } }

        /// <summary>
        /// Loads by Id, the same key that Save writes under.
        /// </summary>
        public virtual bool Load()
        {
            if (_dbAccess == null) CreateDbAccessors(this.UserId);

            return _dbAccess.Load(this, Id);
        }
        public override bool Save()
        {
            if (_dbAccess == null) CreateDbAccessors(this.UserId);

            return _dbAccess.Save(this);
        }

        public void Clear()
        {
            if (_dbAccess != null)
            {
                _dbAccess.Clear();
            }
        }



        }
}
