/*
 * Exposes user lookups and writes that each create a short-lived Entity Framework context. The
 * work itself is delegated to UserRepositoryPostgre overloads that take a context. No context
 * outlives a call, so nothing is shared or tracked between calls.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories;
using PoweredBy.DataAccess.Repositories.Interfaces;
using mireza.Common;
using Dapper;

namespace PoweredBy.DataAccess.PostgreRepositories;

public class ServiceUserRepositoryPostgre : UserRepositoryPostgre, IUserRepository
{
    /// <summary>
    /// Creates one AppDbContext per call. Each context is disposed by the using declaration when
    /// the calling method returns.
    /// </summary>
    private readonly IDbContextFactory<AppDbContext> _contextFactory;
    
    public ServiceUserRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter, IDbContextFactory<AppDbContext> contextFactory)
        : base(connectionFactory, retryExecuter)
    {
        // A null factory is rejected at construction, so every method can rely on it without
        // checks.
        _contextFactory = contextFactory ?? throw new ArgumentNullException(nameof(contextFactory));
    }

    /// <summary>
    /// The list is returned after the context is disposed, so the entries in it are no longer
    /// attached to a live context.
    /// </summary>
    public List<UserEntry> GetAll()
    {
        using var context = _contextFactory.CreateDbContext();
        return GetAll(context);
    }

    public List<UserEntry> GetAll(Guid customerId, UserRole userRole)
    {
        using var context = _contextFactory.CreateDbContext();
        return GetAll(context, customerId, userRole);
    }

    public UserEntry? GetUser(Guid userId)
    {
        using var context = _contextFactory.CreateDbContext();
        return GetUser(context, userId);
    }

    public UserEntry? GetUserByUsername(string username)
    {
        using var context = _contextFactory.CreateDbContext();
        return GetUserByUsername(context, username);
    }

    public UserEntry? GetUserByLogin(string login)
    {
        using var context = _contextFactory.CreateDbContext();
        return GetUserByLogin(context, login);
    }

    /// <summary>
    /// A new context is used for every write, so changes from earlier calls are not carried into
    /// this one.
    /// </summary>
    public void Insert(UserEntry user)
    {
        using var context = _contextFactory.CreateDbContext();
        Insert(context, user);
    }

    public void Update(UserEntry user)
    {
        using var context = _contextFactory.CreateDbContext();
        Update(context, user);
    }

    /// <summary>
    /// Returns the bool result of the context-taking UpdateLock overload unchanged.
    /// </summary>
    public bool UpdateLock(UserEntry user, bool lockAccount)
    {
        using var context = _contextFactory.CreateDbContext();
        return UpdateLock(context, user, lockAccount);
    }

    /// <summary>
    /// Returns the int result of the context-taking overload unchanged; its meaning is set by that
    /// overload.
    /// </summary>
    public int UpdateLoginAttempts(UserEntry user)
    {
        using var context = _contextFactory.CreateDbContext();
        return UpdateLoginAttempts(context, user);
    }
}
