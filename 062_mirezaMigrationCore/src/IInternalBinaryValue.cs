/*
 * Declares an untyped value holder with a string Id and a user id; Value is object, so callers
 * must cast it.
 */
namespace mireza.Migration.Core
{
    public interface IInternalBinaryValue
    {
        object Value { get; set; }
        string Id { get; set; }
        string UserId { get; set; }
    }
}
