/*
 * Declares a history entry with a user id, an id and a hash that saves itself; the caller passes
 * allowUpdate.
 */
using System;

namespace mireza.Migration.Core
{
    public interface IMigrationHistory
    {
        string UserId { get; set; }
        String Id { get; set; }
        String Hash { get; set; }
        bool Save(bool allowUpdate);
    }
}
