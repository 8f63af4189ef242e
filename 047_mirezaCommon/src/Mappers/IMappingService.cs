namespace mireza.Common.Mappers
{
    /// <summary>
    /// Maps one source type to one destination type; each mapper class implements it once per pair.
    /// </summary>
    public interface IMappingService<in TSource, out TDestination>
    {
        TDestination Map(TSource source);
    }

    /// <summary>
    /// Maps any registered pair: the call is handed to the IMappingService of that pair.
    /// </summary>
    public interface IMappingService
    {
        TDestination Map<TSource, TDestination>(TSource source);
    }
}
