namespace mireza.Common.WorkstationHealth.Interface
{
    /// <summary>
    /// T is the shape of one reading, which can be a whole list.
    /// </summary>
    public interface ISystemInfoReader<T>
    {
        /// <summary>
        /// Returns a single result
        /// </summary>
        T Read();
    }
}
