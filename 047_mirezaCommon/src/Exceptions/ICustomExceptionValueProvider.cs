/*
 * Implementers return a single object value through GetCustomExceptionValue.
 */
namespace mireza.Common.Exceptions
{
    public interface ICustomExceptionValueProvider
    {
        object GetCustomExceptionValue();
    }
}
