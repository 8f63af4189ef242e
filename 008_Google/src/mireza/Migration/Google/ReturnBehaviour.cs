/*
 * Three-way choice of return behaviour; Default is the zero value.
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
