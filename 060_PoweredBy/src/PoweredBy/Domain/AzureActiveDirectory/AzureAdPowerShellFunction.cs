using mireza.Migration.PowerShell.Scripts;

namespace PoweredBy.Domain.AzureActiveDirectory;

/// <summary>
/// The PowerShell functions (PowerShellFunctionContext.Function) that create the Azure AD
/// application: multi-tenant (application permissions, certificate) and single-tenant (delegated,
/// client secret).
/// </summary>
public static class AzureAdPowerShellFunction
{
    public const string CreateMultipleTenant = PowerShellFunctions.FunctionNames.CreateAppRegistration;

    public const string CreateSingleTenant = PowerShellFunctions.FunctionNames.CreateAppDelegatedRegistration;
}
