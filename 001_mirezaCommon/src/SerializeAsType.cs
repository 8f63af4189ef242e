/*
 * Serialization format choice: Default, Binary or Json.
 */
namespace mireza.Common {
  public enum SerializeAsType {
    Default,
    Binary,
    Json
  }
}
