/*
 * Stores user accounts through the generic Repository base, whose constructor is given the stored
 * procedure names, and adds login lookup, per-customer listing and the login-attempt and lock
 * bookkeeping.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using mireza.Common;
using Dapper;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.Repositories
{
    public class UserRepository : Repository<UserEntry, Guid>, IUserRepository
    {
        public UserRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
            : base(connectionFactory, retryExecuter, "GetUsers", "GetUsers", "InsertUser", "DeleteUser", "UpdateUser")
        {
        }

        public UserEntry GetUserByLogin(string login)
        {
            return ExecuteQuerySingle(_getByIdSp, new { username = login });
        }

        public List<UserEntry> GetAll(Guid customerId, UserRole userRole)
        {
            return GetList(_getAllSp, new { customerId = customerId, userRole = (int)userRole }).ToList();
        }

        public int UpdateLoginAttempts(UserEntry user)
        {
            ThrowIf.Argument.IsNull(user, nameof(user));

            // Increments and persists the counter, then returns it, so 2 attempts becomes 3.
            user.LoginAttempts++;
            Update(user);

            return user.LoginAttempts;
        }

        public bool UpdateLock(UserEntry user, bool lockAccount)
        {
            ThrowIf.Argument.IsNull(user, nameof(user));

            user.LockedAccount = lockAccount;
            // Locking stamps the lock time in UTC and leaves the attempt count unchanged.
            // Unlocking resets attempts to 0 and leaves DateTimeLocked as it was.
            if (lockAccount)
            {
                user.DateTimeLocked = DateTime.UtcNow;
            }
            else
            {
                user.LoginAttempts = 0;
            }

            Update(user);

            // Returns true whenever Update returns without throwing.
            return true;
        }
    }
}
