/*
 * Address-book record that is matched in storage by its Name and UserId columns, not by its Id.
 * Each new instance gets a fresh random Id. GetExistingId returns the Id of the first stored row
 * that matches, Exists reports whether any row matches, and Save(bool) forwards to the base save.
 */
using System;
using JetBrains.Annotations;

namespace mireza.Migration.Core
{
    public partial class InternalAddressBook : InternalBase
    {
        [NotNull]
        // ReSharper disable once UnusedMember.Global
        public string Name { get; set; }

        [NotNull]
        public const string MAIN_CONTACTS_FOLDER = "%%MAIN_CONTACTS_FOLDER%%";

        public InternalAddressBook([NotNull] Configuration configuration, [CanBeNull] string userId)
            : base(configuration, userId)
        {
            // A new GUID for every instance means two objects for the same book never share an Id
            // until one loads the stored value.
            this.Id = Guid.NewGuid().ToString();
        }

        [CanBeNull]
        public string GetExistingId()
        {
            try
            {
                // Any exception during the lookup yields null, which is the same result as finding
                // no match.
                mireza.Common.TableEntry[] results = _dbAccess.GetEntries(nameof(Name), this.Name, nameof(UserId), base.UserId);
                if (results == null || results.Length == 0)
                {
                    return null;
                }

                return results[0].Id;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public override bool Exists()
        {
            try
            {
                mireza.Common.TableEntry[] results = _dbAccess.GetEntries(nameof(Name), this.Name, nameof(UserId), base.UserId);
                if (results == null || results.Length == 0)
                {
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                // When the lookup throws, Exists answers true, so the book is treated as already
                // stored.
                return true;
            }
        }

        public bool Save(bool update)
        {
            return base.Save(update);
        }
    }
}
