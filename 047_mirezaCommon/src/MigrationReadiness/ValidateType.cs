/*
 * Two validation kinds: DefaultSettings valued 0 and Required valued 10.
 */
using System.Runtime.CompilerServices;
using System.Security.AccessControl;

namespace mireza.Common.MigrationReadiness
{
    public enum ValidateType
    {
        DefaultSettings = 0,
        Required = 10
    }
}
