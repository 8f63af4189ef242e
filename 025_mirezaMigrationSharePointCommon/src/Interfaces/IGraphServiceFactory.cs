/*
 * Declares a factory whose two methods each take the same configuration resolver and return,
 * respectively, a Graph reader or a Graph writer.
 */
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;

namespace mireza.Migration.SharePoint.Common.Interfaces
{
    public interface IGraphServiceFactory
    {
        IGraphServiceReader CreateServiceReader(IConfigurationResolver configurationResolver);

        IGraphServiceWriter CreateServiceWriter(IConfigurationResolver configurationResolver);
    }
}
