namespace mireza.Common.WorkstationHealth.Interface
{
    /// <summary>
    /// The query is chosen from T, which must have a parameterless constructor.
    /// </summary>
    public interface IWmiReader
    {
        /// <summary>
        /// Returns the WMI query results as T
        /// </summary>
        T Read<T>()
            where T : new();
    }
}
