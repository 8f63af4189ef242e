/*
 * Adds no members to the binary value record; it exists only as a separate type.
 */
namespace mireza.Migration.Core
{
    // ReSharper disable once UnusedMember.Global
    public class InternalBinaryValueStatic : InternalBinaryValue
    {
        public InternalBinaryValueStatic() : base()
        {
        }
    }
}
