using System;
using System.IO;

/// <summary>
/// Shared state of the protected-code views that AppResources hands out: the protected method
/// bodies live, encoded, in the manifest resource that AppResources.OpenManifestResource opens.
/// </summary>
internal sealed class StoreContext
{
}

/// <summary>
/// Runs a protected method body (e.g. LicenseForm's Save handler) from the encoded manifest
/// resource. The decoder of that resource is not part of this code and none is written (hidden
/// content stays hidden), so xb runs nothing and reports that; the licence is not saved or passed.
/// </summary>
internal sealed class StoreView
{
    private readonly StoreContext context;

    public StoreView(StoreContext context)
    {
        this.context = context;
    }

    public object xb(Stream resource, string key, object[] arguments)
    {
        throw new NotSupportedException("The protected handler '" + key + "' cannot run: its code is not available in this build.");
    }
}
