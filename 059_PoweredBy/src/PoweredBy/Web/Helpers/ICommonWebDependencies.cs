/*
 * Extends the domain common dependencies with a settable activity tracker and an AutoMapper
 * mapper.
 */
namespace PoweredBy.Web.Helpers
{
	using PoweredBy.Domain.Interfaces;

    public interface ICommonWebDependencies : Domain.Interfaces.ICommonDependencies
    {
	    IFlamingoWebActivityTracker FlamingoTracker { get; set; }

	    AutoMapper.IMapper Mapper { get; }
    }
}
