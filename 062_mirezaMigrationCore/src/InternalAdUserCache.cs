/*
 * Persists a list of directory principals as a single row under a fixed constant Id, in the store
 * chosen by the name the constructor passes as the user id. Load and Save create the database
 * accessor on demand before they use it.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;

namespace mireza.Migration.Core
{
    public class InternalAdUserCache : InternalBase
    {
        [NotNull]
        // ReSharper disable once UnusedMember.Global
        public List<ActiveDirectoryPrincipal> Items { get; set; } = new List<ActiveDirectoryPrincipal>();

        /// <summary>
        /// The base constructor gets "CtsAdUsersCache" as its userId, so UserId is set and an
        /// accessor is built here at construction.
        /// </summary>
        public InternalAdUserCache([NotNull] Configuration configuration) :
            base(configuration, "CtsAdUsersCache")
        {
            // we only need one row.
            Guid guid = Guid.Empty;
            this.Id = guid.ToString();
        }

        public virtual bool Load()
        {
            if (_dbAccess == null)
            {
                this.CreateDbAccessors(this.UserId);
            }

            Guid guid = Guid.Empty;
            // Load looks up the same fixed Id that the constructor assigned, so the one row is
            // always read back under that key.
            return _dbAccess.Load(this, guid.ToString());
        }

        public override bool Save()
        {
            if (_dbAccess == null)
            {
                this.CreateDbAccessors(this.UserId);
            }

            // allowUpdate is passed as true, so each repeated save overwrites the single row.
            return this._dbAccess.Save(this, true);
        }

        public void Clear()
        {
            // Clear does nothing when no accessor has been created yet.
            _dbAccess?.Clear();
        }
    }
}
