/*
 * Cache of string pairs stored as a single record per name. The base user id becomes the name plus
 * "_UserCache", and Id is always the empty-GUID string. Load and Save each create the data
 * accessors first if none exist. Load always asks for the empty-GUID id, and Save always passes
 * true.
 */
using mireza.Common;
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    public class InternalUserCache : InternalBase
    {
        /// <summary>
        /// For example, the name "Sales" gives the user id "Sales_UserCache".
        /// </summary>
        public InternalUserCache(Configuration configuration, string name) : base(configuration, $"{name}_UserCache")
        {
            this.Id = Guid.Empty.ToString();
        }

        /// <summary>
        /// Items and SuspendedItems are independent maps, so nothing here moves an entry from one
        /// to the other.
        /// </summary>
        private Dictionary<string, string> items = new Dictionary<string, string>();
        [LongText(true)]
        public Dictionary<string, string> Items { get => this.items; set => this.items = value; }

        private Dictionary<string, string> suspendedItems = new Dictionary<string, string>();
        [LongText(true)]
        public Dictionary<string, string> SuspendedItems { get => this.suspendedItems; set => this.suspendedItems = value; }

        public virtual bool Load()
        {

            if (_dbAccess == null)
            {
                this.CreateDbAccessors(UserId);
            }

            return _dbAccess.Load(this, Guid.Empty.ToString());
        }

        public override bool Save()
        {
            if (_dbAccess == null)
            {
                this.CreateDbAccessors(UserId);
            }

            return _dbAccess.Save(this, true);
        }

        public void Clear()
        {
            // Does nothing until Load or Save has created an accessor, so calling Clear on a fresh
            // instance has no effect.
            if (_dbAccess != null)
            {
                _dbAccess.Clear();
            }
        }
    }
}
