/*
 * PowerShell authentication choices with explicit values, from Basic at 0 to Negotiate at 3.
 */
using Independentsoft.Exchange;
using System.Management.Automation;
using NLog;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS.ServiceResolver;

namespace mireza.Migration.ExchangeWS.Powershell
{
    public enum PsAuthenticationMethod
    {
        Basic = 0,
        Digest = 1,
        Kerberos = 2,
        Negotiate = 3
    }
}
