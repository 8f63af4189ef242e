/*
 * Declares Guid-keyed user storage, with lookup by login, listing by customer and role, and
 * updates of login attempts and lock state that each take a UserEntry.
 */
using System;
using System.Collections.Generic;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.Models;

namespace PoweredBy.DataAccess.Repositories {
    public interface IUserRepository : IRepository<UserEntry, Guid> {
        UserEntry GetUserByLogin(string login);
        List<UserEntry> GetAll(Guid customerId, UserRole role);
        int UpdateLoginAttempts(UserEntry userName);
        bool UpdateLock(UserEntry userName, bool lockAccount);
    }
}
