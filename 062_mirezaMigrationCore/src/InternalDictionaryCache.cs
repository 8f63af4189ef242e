/*
 * Keeps a string-to-string dictionary that is loaded and saved as a single record through the base
 * class's database accessor. The record uses the given name plus a "-cache" suffix and a fixed Id.
 * Load and Save create the accessor from UserId on first use, while Clear does nothing until one
 * of them has done so.
 */
using mireza.Common;
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    /// <summary>
    /// A instance-only version of the Dictionary cache. DO NOT use this class as a singleton.
    /// </summary>
    public class InternalDictionaryCache : InternalBase
    {
        public InternalDictionaryCache(Configuration configuration, string name) : base(configuration, name + "-cache")
        {
            this.Id = Guid.Empty.ToString();
        }

        private Dictionary<string, string> _items = new Dictionary<string, string>();

        [LongText(longText: true)]
        public Dictionary<string, string> Items { get { return _items; } set { _items = value; } }

        public virtual bool Load()
        {
            if (_dbAccess == null)
            {
                this.CreateDbAccessors(this.UserId);
            }

            // Loads with the same fixed id set in the constructor, so the load targets the single
            // record this cache saves.
            return _dbAccess.Load(this, Guid.Empty.ToString());
        }

        public override bool Save()
        {
            if (_dbAccess == null)
            {
                this.CreateDbAccessors(this.UserId);
            }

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
