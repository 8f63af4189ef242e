/*
 * Keeps a string-to-string dictionary as a single stored record per cache name. Load and Save
 * create the database accessors on first use. Every instance gets the same fixed id, and Load
 * requests exactly that id.
 */
using mireza.Common;
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace mireza.Migration.Core
{
    public class InternalDictionaryCache : InternalBase
    {
        public InternalDictionaryCache(Configuration configuration, string name)
            : base(configuration, name + "_cache")
        {
            this._id = Guid.Empty.ToString();
        }

        private Dictionary<string, string> _items = new Dictionary<string, string>();

        [LongText(true)]
        public Dictionary<string, string> Items
        {
            get
            {
                return this._items;
            }
            set
            {
                this._items = value;
            }
        }

        /// <summary>
        /// The fixed id passed to Load matches the one set in the constructor, so a cache always
        /// reloads its own single record.
        /// </summary>
        public virtual bool Load()
        {
            if (this._dbAccess == null)
                this.CreateDbAccessors(this.UserId);

            return this._dbAccess.Load(this, Guid.Empty.ToString());
        }

        public override bool Save()
        {
            if (this._dbAccess == null)
                this.CreateDbAccessors(this.UserId);

            return this._dbAccess.Save(this, true);
        }

        /// <summary>
        /// Before any Load or Save, the accessor is still null and this call does nothing.
        /// </summary>
        public void Clear()
        {
            if (this._dbAccess != null)
            {
                this._dbAccess.Clear();
            }
        }
    }
}
