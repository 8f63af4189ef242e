using mireza.Migration.Core;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Common.User;
namespace PoweredBy.Domain.Connections.Helpers;
using System;
using System.Linq;

/// <summary>
/// Implementation of connection name validation logic.
/// </summary>
public class ConnectionNameValidator : IConnectionNameValidator
{
    private readonly IPlatformConnectionRepository _connectionRepository;
    private readonly IUserInfoProvider _userInfoProvider;

    /// <summary>
    /// Constructs a new instance of the <see cref="ConnectionNameValidator"/> class.
    /// </summary>
    /// <param name="connectionRepository">Repository used to retrieve platform connections from the database.</param>
    /// <param name="userInfoProvider">Provides information about the current user.</param>
    /// <exception cref="ArgumentNullException">Thrown when any of the constructor arguments are <c>null</c>.</exception>
    public ConnectionNameValidator(IPlatformConnectionRepository connectionRepository, IUserInfoProvider userInfoProvider)
    {
        _connectionRepository = connectionRepository ?? throw new ArgumentNullException(nameof(connectionRepository));
        _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
    }

    /// <summary>
    /// Determines whether a connection name already exists for the current user,
    /// specific platform and connection type.
    /// </summary>
    /// <param name="connectionName">The name of the connection to check.</param>
    /// <param name="connectionType">The type of the connection.</param>
    /// <returns><c>true</c> if the connection name exists; otherwise <c>false</c>.</returns>
    public bool ConnectionNameExistsForCustomerAndPlatformType(string connectionName, PlatformConnectionType connectionType)
    {
        // Every connection of the current user's customer is checked, whatever its platform, so
        // the same name on two platforms of one type still counts as a clash.
        var existingConnections = _connectionRepository.GetByCustomerId(_userInfoProvider.CurrentUser.CustomerId);

        // A null result from the repository is treated as no connections, so the name counts as
        // free.
        if (existingConnections == null)
        {
            return false;
        }

        // Names match without regard to case, so "Main" and "main" clash when they share a
        // connection type.
        return existingConnections.Any(c =>
            c.Name.Equals(connectionName, StringComparison.OrdinalIgnoreCase)
            && c.ConnectionType == connectionType);
    }
}
