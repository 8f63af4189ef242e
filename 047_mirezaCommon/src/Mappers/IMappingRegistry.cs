namespace mireza.Common.Mappers
{
    /// <summary>
    /// Finds the mapper registered for a source and destination pair.
    /// </summary>
    public interface IMappingRegistry
    {
        /// <summary>
        /// False, with a null mapper, when no mapper is registered for the pair.
        /// </summary>
        bool TryResolve<TSource, TDestination>(out IMappingService<TSource, TDestination> mappingService);
    }
}
