using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace mireza.Common.Properties;  // one assembly now: keeps this generated accessor apart from 039's Resources2
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
[DebuggerNonUserCode]
internal sealed class Resources2
{
    private static ResourceManager resourceManager;
    private static CultureInfo resourceCulture;

    internal Resources2()
    {
    }

    internal static ResourceManager GetResourceManager()
    {
        if (resourceManager == null)
        {
            resourceManager = new ResourceManager("mireza.Common.Properties.Resource", typeof(Resources2).Assembly);
        }
        return resourceManager;
    }

    internal static CultureInfo GetResourceCulture()
    {
        return resourceCulture;
    }

    internal static void SetResourceCulture(CultureInfo culture)
    {
        resourceCulture = culture;
    }

    internal static string GetCidrResource()
    {
        return GetResourceManager().GetString("cidr", resourceCulture);
    }
}
