/*
 * Two script kinds: EmbeddedResource is 0 and the default, and Script is 1.
 */
namespace mireza.Migration.Core
{
    public enum ScriptType
    {
        EmbeddedResource,
        Script
    }
}
