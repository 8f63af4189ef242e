/*
 * Proxy choice: the default setting or one given explicitly.
 */
namespace mireza.Common
{
    public enum ProxyType
    {
        Default,
        Explicit
    }
}
