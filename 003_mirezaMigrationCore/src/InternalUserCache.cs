/*
 * Keeps two string-to-string dictionaries, one for active entries and one for suspended ones, and
 * saves them as a single record. The constructor appends "_cache" to the given name to form the
 * user id. It also fixes the id to Guid.Empty's string, which is the same id Load passes. Load and
 * Save create the database accessor the first time either runs.
 */
using System;
using System.Collections.Generic;
using mireza.Common;

namespace mireza.Migration.Core
{
    public class InternalUserCache : InternalBase
    {
        private Dictionary<string, string> _cache = new Dictionary<string, string>();
        private Dictionary<string, string> _suspendedCache = new Dictionary<string, string>();

        /// <summary>
        /// Constructor.
        /// </summary>
        public InternalUserCache(Configuration configuration, string name) : base(configuration, name + "_cache")
        {
            // The fixed id makes each Load and Save for a given name address the same record.
            _id = Guid.Empty.ToString();
        }

        /// <summary>
        /// Holds the cache.
        /// </summary>
        [LongText(true)]
        public Dictionary<string, string> Items
        {
            get { return _cache; }
            set
            {
                _cache = value;
            }
        }

        [LongText(true)]
        public Dictionary<string, string> SuspendedItems
        {
            get { return _suspendedCache; }
            set
            {
                _suspendedCache = value;
            }
        }

        /// <summary>
        /// Load the cache.
        /// </summary>
        public virtual bool Load()
        {
            // The accessor is created on first use, so Load and Save can be called in either
            // order.
            if (_dbAccess == null)
            {
                CreateDbAccessors(UserId);
            }
            return _dbAccess.Load(this, Guid.Empty.ToString());
        }

        /// <summary>
        /// Save the cache.
        /// </summary>
        public override bool Save()
        {
            if (_dbAccess == null)
            {
                CreateDbAccessors(UserId);
            }
            return _dbAccess.Save(this, true, null);
        }

        /// <summary>
        /// Clear the cache.
        /// </summary>
        public void Clear()
        {
            // Does nothing until Load or Save has created the accessor. The in-memory Items and
            // SuspendedItems keep their contents either way.
            if (_dbAccess != null)
                _dbAccess.Clear();
        }
    }
}
