using Autofac;
using Microsoft.Extensions.DependencyInjection;
using PoweredBy.Domain;

namespace PoweredBy.ToolsService
{
    /// <summary>
    /// Registers the domain's mappers (RegisterMappersExtension.RegisterDomainMapping: one
    /// IMappingService&lt;TSource, TDestination&gt; per pair, as singletons) in the service's
    /// container, where the MappingResolver of autofac.json looks them up through the
    /// MicrosoftDiMappingRegistry: the import of migration items maps the source's users to
    /// migration items, and every notification maps itself to its stored entry. The program's
    /// autofac.json names it as "PoweredBy.ToolsService.DomainMappingModule, mireza.Engine".
    /// </summary>
    public class DomainMappingModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            foreach (var mapper in new ServiceCollection().RegisterDomainMapping())
            {
                builder.RegisterType(mapper.ImplementationType).As(mapper.ServiceType).SingleInstance();
            }
        }
    }
}
