/*
 * Proxy selection, either the default proxy or an explicit one.
 */
namespace mireza.Common {
  public enum ProxyType {
    Default,
    Explicit
  }
}
