/*
 * Adds no members to the binary value record; it differs only by being a separate type.
 */
namespace mireza.Migration.Core
{
    public class InternalBinaryFileData : InternalBinaryValue
    {
        public InternalBinaryFileData() : base()
        {
        }
    }
}
