using mireza.Common.Mappers;
using System;

namespace PoweredBy.Common.Mappers
{
    /// <summary>
    /// Microsoft DI container for finding mapping objects
    /// </summary>
    public class MicrosoftDiMappingRegistry : IMappingRegistry
    {
        private readonly IServiceProvider serviceProvider;

        public MicrosoftDiMappingRegistry(IServiceProvider serviceProvider) 
            => this.serviceProvider = serviceProvider ?? throw new ArgumentNullException(ResourceStrings.GetString(1006290988));

        /// <summary>
        /// Tries to resolve the mapping service from the service provider
        /// </summary>
        /// <typeparam name="TSource">The source strong type</typeparam>
        /// <typeparam name="TDestination">The destination strong type</typeparam>
        /// <param name="mappingService">The mapper service out for the request call</param>
        /// <returns>True is the mapping service can be found</returns>
        public bool TryResolve<TSource, TDestination>(out IMappingService<TSource, TDestination> mappingService)
        {
            // GetService returns null for an unregistered service type, so a missing mapper
            // becomes false rather than an exception. The as cast turns a registration of the
            // wrong type into null the same way.
            IMappingService<TSource, TDestination> mapperFound = serviceProvider.GetService(typeof(IMappingService<TSource, TDestination>)) as IMappingService<TSource, TDestination>;

            if(mapperFound == null) 
            {
                mappingService = null;
                return false;
            }

            mappingService = mapperFound;
            return true;
        }
    }
}
