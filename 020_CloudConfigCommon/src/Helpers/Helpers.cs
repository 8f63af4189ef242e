// The Cloud Config helpers' namespace, which ServiceController imports; its helpers are not part
// of this repository, and nothing that is here calls one, so the namespace holds only this marker.
namespace CloudConfig.Common.Helpers
{
    internal static class HelpersNamespace
    {
    }
}
