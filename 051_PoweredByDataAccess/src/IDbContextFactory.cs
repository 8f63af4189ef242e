using Microsoft.EntityFrameworkCore;

namespace PoweredBy.DataAccess;

/// <summary>
/// Creates a new EF Core context for each unit of work (the Postgre user repositories open one
/// per call and dispose it). EF Core on .NET Framework (3.1) has no context factory of its own.
/// </summary>
public interface IDbContextFactory<out TContext> where TContext : DbContext
{
    TContext CreateDbContext();
}

/// <summary>
/// Context factory of AppDbContext: each context is built from the same options (provider and
/// connection string), which the host registers.
/// </summary>
public class AppDbContextFactory : IDbContextFactory<Repositories.AppDbContext>
{
    private readonly DbContextOptions<Repositories.AppDbContext> _options;

    public AppDbContextFactory(DbContextOptions<Repositories.AppDbContext> options)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
    }

    public Repositories.AppDbContext CreateDbContext()
    {
        return new Repositories.AppDbContext(_options);
    }
}
