using mireza.Common;
using System;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Contact table
    /// </summary>
    public class InternalAddressBook : InternalBase
    {
        private string _name = default;

        public const string MAIN_CONTACTS_FOLDER = "%%MAIN_CONTACTS_FOLDER%%";

        public InternalAddressBook(Configuration configuration, string userId) : base(configuration, userId)
        {
            // Each new address book gets a fresh GUID as its id, so a second instance with the
            // same name is a distinct record until GetExistingId is used to find the stored one.
            _id = Guid.NewGuid().ToString();
        }


        /// <summary>
        /// Address book name
        /// </summary>
        public string Name { get => _name; set => _name = value; }

        /// <summary>
        /// Get the id of this address book object when it exists in NGDDB
        /// </summary>
        /// <returns></returns>
        public string GetExistingId()
        {
            try
            {
                // Lookup matches on both Name and UserId, so the same book name under another user
                // is not found here.
                var existingEntries = _dbAccess.GetEntries(
                        nameof(Name), Name,
                        nameof(UserId), UserId);

                if (existingEntries == null || existingEntries.Length == 0)
                {
                    return null;
                }
                else
                {
                    // When several entries share this name for the user, the first returned is
                    // taken; the order depends on the store.
                    return existingEntries[0].Id; // pick the first one
                }
            }
            catch (Exception)
            {
                // Any lookup failure is reported as "not found", the same as an empty result.
                return null;
            }
        }

        /// <summary>
        /// Check if this address book object exists in NGDDB
        /// </summary>
        /// <returns></returns>
        public override bool Exists()
        {
            try
            {
                var existingEntries = _dbAccess.GetEntries(
                        nameof(Name), Name,
                        nameof(UserId), UserId);

                if (existingEntries == null || existingEntries.Length == 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception)
            {
                // A lookup failure is reported as existing, the opposite of GetExistingId, so
                // callers lean toward not creating a duplicate.
                return true;
            }
        }

        /// <summary>
        /// Save to NGDDB
        /// </summary>
        /// <param name="update">for update when exists</param>
        /// <returns></returns>
        public new bool Save(bool update)
        {
            // Hides the base Save(bool) rather than overriding it; a call through an InternalBase
            // reference still reaches the same base method.
            return base.Save(update);
        }
    }
}
