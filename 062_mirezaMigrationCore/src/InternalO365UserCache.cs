/*
 * Holds user entries keyed by string, without regard to case. The cache is stored under an Id made
 * of the given name plus a fixed suffix and is reloaded through the base class's database
 * accessor.
 */
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    public class InternalO365UserCache : InternalBase
    {
        /// <summary>
        /// With OrdinalIgnoreCase, keys that differ only in letter case collide, so calling Add
        /// with the second one throws.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, mireza.Migration.Core.OneDriveSharePoint.UserGroupDetailed> usersField = new System.Collections.Generic.Dictionary<string, mireza.Migration.Core.OneDriveSharePoint.UserGroupDetailed>(System.StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Passes no IDbAccess, and Load creates accessors while _dbAccess is still null.
        /// </summary>
        public InternalO365UserCache(mireza.Migration.Core.Configuration configuration, string name) : 
                base(configuration, name + fd.blk(-1583584951), ((mireza.Common.IDbAccess)(null)))
        {
            this.Id = name + fd.blk(-1583584951);
        }

        public InternalO365UserCache()
        {
        }

        public System.Collections.Generic.Dictionary<string, mireza.Migration.Core.OneDriveSharePoint.UserGroupDetailed> Users
        {
            get
            {
                return this.usersField;
            }
            set
            {
                this.usersField = value;
            }
        }

        /// <summary>
        /// Creates accessors for UserId only when none exist yet, then returns whatever
        /// _dbAccess.Load reports for this instance and its Id.
        /// </summary>
        public virtual bool Load()
        {
            if (this._dbAccess == null)
            {
                this.CreateDbAccessors(this.UserId);
            }

            return this._dbAccess.Load(this, this.Id);
        }
    }
}
