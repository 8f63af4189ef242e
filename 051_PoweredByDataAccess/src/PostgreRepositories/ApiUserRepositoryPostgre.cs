/*
 * Binds the context-taking user operations inherited from UserRepositoryPostgre to one
 * AppDbContext given at construction. It exposes them through IUserRepository without a context
 * parameter. Each method forwards its arguments, with _context first, to the base overload of the
 * same name and returns that overload's result unchanged.
 */
using mireza.Common;
using Microsoft.EntityFrameworkCore;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories;
using System;
using System.Collections.Generic;

namespace PoweredBy.DataAccess.PostgreRepositories
{
    public class ApiUserRepositoryPostgre : UserRepositoryPostgre, Repositories.Interfaces.IUserRepository
    {
        /// <summary>
        /// Every call on this repository uses this same instance, so entities tracked by it stay
        /// tracked across calls for the repository's lifetime.
        /// </summary>
        private readonly AppDbContext _context;
        public ApiUserRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter, AppDbContext context) 
            : base(connectionFactory, retryExecuter)
        {
            // A missing context fails here at construction rather than at the first query.
            _context = context ?? throw new System.ArgumentNullException(nameof(context));
        }
        public List<UserEntry> GetAll() 
        {
            return GetAll(_context);
        }
        public List<UserEntry> GetAll(Guid customerId, UserRole userRole) 
        {
            return GetAll(_context, customerId, userRole);
        }
        public UserEntry GetUser(Guid userId) 
        {
            return GetUser(_context, userId);
        }
        public UserEntry GetUserByUsername(string username) 
        {
            return GetUserByUsername(_context, username);
        }
        public UserEntry GetUserByLogin(string login)
        {
            return GetUserByLogin(_context, login);
        }
        public void Insert(UserEntry user)
        {
            Insert(_context, user);
        }
        public void Update(UserEntry user)
        {
            Update(_context, user);
        }
        public bool UpdateLock(UserEntry user, bool lockAccount)
        {
            return UpdateLock(_context, user, lockAccount);
        }
        public int UpdateLoginAttempts(UserEntry user)
        {
            return UpdateLoginAttempts(_context, user);
        }
    }
}
