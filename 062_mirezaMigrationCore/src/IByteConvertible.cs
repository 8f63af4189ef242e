namespace mireza.Migration.Core
{
    /// <summary>
    /// A history record that is sent to Redis as a compact byte form.
    /// </summary>
    public interface IByteConvertible
    {
        byte[] GetBytes();

        void FromBytes(byte[] ba);
    }
}
