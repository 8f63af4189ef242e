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

/// <summary>
/// Reads go through Entity Framework Core, and each call creates and disposes its own short-lived
/// context.
/// </summary>
public class ServiceUserRepositoryPostgre : UserRepositoryPostgre, IUserRepository
{
    private readonly IDbContextFactory<AppDbContext> _contextFactory;
    
    public ServiceUserRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter, IDbContextFactory<AppDbContext> contextFactory)
        : base(connectionFactory, retryExecuter)
    {
        // Fails at construction rather than on the first read when no context factory is given.
        _contextFactory = contextFactory ?? throw new ArgumentNullException(nameof(contextFactory));
    }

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
}
