/*
 * Gives typed access to the mireza.Common.Properties.Resource string table in this assembly. The
 * ResourceManager is created on first use and kept in a static field, and each lookup goes through
 * it with the culture set by SetResourceCulture.
 */
namespace mireza.Common.Properties;  // one assembly now: keeps this generated accessor apart from the other parts' ResourceStrings

/// <summary>
/// Strongly typed access to the "mireza.Common.Properties.Resource" resources in this
/// assembly.
/// </summary>
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
internal sealed class ResourceStrings
{
    private static global::System.Resources.ResourceManager resourceMan;

    /// <summary>
    /// Null until SetResourceCulture is called; a null culture makes ResourceManager use the
    /// current UI culture.
    /// </summary>
    private static global::System.Globalization.CultureInfo resourceCulture;

    internal ResourceStrings()
    {
    }

    internal static global::System.Resources.ResourceManager GetResourceManager()
    {
        if ((resourceMan == null))
        {
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("mireza.Common.Properties.Resource", typeof(ResourceStrings).Assembly);
            resourceMan = temp;
        }

        return resourceMan;
    }

    internal static global::System.Globalization.CultureInfo GetResourceCulture()
    {
        return resourceCulture;
    }

    internal static void SetResourceCulture(global::System.Globalization.CultureInfo culture)
    {
        resourceCulture = culture;
    }

    internal static string GetCidr()
    {
        // GetString returns null when no "cidr" entry exists for the culture or its fallbacks.
        return GetResourceManager().GetString("cidr", resourceCulture);
    }
}
