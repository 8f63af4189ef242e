/*
 * Keeps a cached global-administrator email and flag under a user id made from the given name plus
 * Constants.CacheAppendId. The record is always read and written under one constant id. Load and
 * Save create the data accessor when none exists yet; Clear acts only on an accessor that already
 * exists.
 */
using mireza.Common;

namespace mireza.Migration.Core
{
    public class InternalSharePointCache : InternalBase
    {
        private string _globalAdministratorEmail;
        private bool _isGlobalAdministrator;

        public InternalSharePointCache(Configuration configuration, string name) : 
            base(configuration, name + Constants.CacheAppendId, null)
        {
            // The same constant id is used here and in Load, so each cache name maps to a single
            // record.
            Id = System.Guid.Empty.ToString();
        }

        public string GlobalAdministratorEmail { get { return _globalAdministratorEmail; } set { _globalAdministratorEmail = value; } }

        public bool IsGlobalAdministrator { get { return _isGlobalAdministrator; } set { _isGlobalAdministrator = value; } }

        /// <summary>
        /// Creates the accessors from UserId on first use; later calls reuse the existing
        /// _dbAccess.
        /// </summary>
        public virtual bool Load()
        {
            if (_dbAccess == null)
            {
                CreateDbAccessors(UserId);
            }

            return _dbAccess.Load(this, System.Guid.Empty.ToString());
        }

        public override bool Save()
        {
            if (_dbAccess == null)
            {
                CreateDbAccessors(UserId);
            }

            return _dbAccess.Save(this, true, null);
        }

        public void Clear()
        {
            // Without an accessor this does nothing, so calling Clear before any Load or Save has
            // no effect.
            if(_dbAccess != null)
                _dbAccess.Clear();
        }
    }
}
