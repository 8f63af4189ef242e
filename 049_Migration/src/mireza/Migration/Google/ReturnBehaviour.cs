/*
 * Picks a default value, a thrown exception or null as the outcome of an operation.
 */
namespace mireza.Migration.Google
{
  public enum ReturnBehaviour
  {
    Default,
    Throw,
    Null
  }
}
