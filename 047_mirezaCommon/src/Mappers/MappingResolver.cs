namespace mireza.Common.Mappers
{
    /// <summary>
    /// The general mapper: looks up the pair's mapper in the registry and runs it.
    /// </summary>
    public class MappingResolver : IMappingService
    {
        private readonly IMappingRegistry _registry;

        public MappingResolver(IMappingRegistry registry)
        {
            _registry = registry ?? throw new ArgumentNullException(nameof(registry));
        }

        /// <summary>
        /// A pair with no registered mapper throws InvalidOperationException naming both types.
        /// </summary>
        public TDestination Map<TSource, TDestination>(TSource source)
        {
            if (!_registry.TryResolve<TSource, TDestination>(out var mapper))
            {
                throw new InvalidOperationException($"No mapper is registered from {typeof(TSource).FullName} to {typeof(TDestination).FullName}.");
            }

            return mapper.Map(source);
        }
    }
}
