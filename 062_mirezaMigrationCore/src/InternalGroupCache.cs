/*
 * Persistent set of strings stored as a single record in the store named by the name plus
 * "_cache". The Id is always the empty-GUID string, and Load reads that same key, so each cache
 * store holds one entry. Load and Save create the accessor on first use.
 */
using mireza.Common;
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    public class InternalGroupCache : InternalBase
    {
        #region Constructors
        public InternalGroupCache(Configuration configuration, string name)
            : base(configuration, (name + "_cache"))
        {
            Id = System.Guid.Empty.ToString();
        }

        #endregion Constructors

        HashSet<string> items = new HashSet<string>();

        [LongText(true)]
        public HashSet<string> Items { get { return items; } set { items = value; } }

        /// <summary>
        /// Loads by the fixed empty-GUID key rather than by Id; the two agree unless Id is changed
        /// after construction.
        /// </summary>
        public virtual bool Load()
        {
            if (_dbAccess == null) CreateDbAccessors(this.UserId);

            return _dbAccess.Load(this, System.Guid.Empty.ToString());
        }
        public override bool Save()
        {
            if (_dbAccess == null) CreateDbAccessors(this.UserId);

            return _dbAccess.Save(this);
        }


        /// <summary>
        /// Clears only when Load or Save has already created the accessor; otherwise nothing
        /// happens.
        /// </summary>
        public void Clear()
        {
            if (_dbAccess != null)
            {
                _dbAccess.Clear();
            }
        }



    }
}
