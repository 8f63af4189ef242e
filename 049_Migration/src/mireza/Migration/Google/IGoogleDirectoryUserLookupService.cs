/*
 * Returns user configurations for the given lookup parameters, passing a CancellationToken
 * through.
 */
using System.Collections.Generic;
using System.Threading;
using mireza.Migration.Core;

namespace mireza.Migration.Google
{
    public interface IGoogleDirectoryUserLookupService
    {
        List<UserConfiguration> GetUserList(CancellationToken token, DomainUsers.UsersLookupServiceParameters parameters);
    }
}
