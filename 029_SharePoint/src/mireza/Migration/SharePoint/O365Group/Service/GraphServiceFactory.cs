using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.Common.Interfaces;

namespace mireza.Migration.SharePoint.O365Group.Service
{
    public class GraphServiceFactory : IGraphServiceFactory
    {
        public GraphServiceFactory()
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="IGraphServiceReader"/> relying on the provided <see cref="IConfigurationResolver"/> configurations.
        /// </summary>
        /// <param name="configurationResolver">Instance of <see cref="IConfigurationResolver"/>.</param>
        /// <returns>A new instance of <see cref="IGraphServiceReader"/>.</returns>
        public IGraphServiceReader CreateServiceReader(IConfigurationResolver configurationResolver)
        {
            if (!configurationResolver.IsModernAuthentication)
            {
                return null;
            }

            return new GraphServiceReader2(configurationResolver);
        }

        /// <summary>
        /// Creates a new instance of <see cref="IGraphServiceWriter"/> relying on the provided <see cref="IConfigurationResolver"/> configurations.
        /// </summary>
        /// <param name="configurationResolver">Instance of <see cref="IConfigurationResolver"/>.</param>
        /// <returns>A new instance of <see cref="IGraphServiceWriter"/>.</returns>
        public IGraphServiceWriter CreateServiceWriter(IConfigurationResolver configurationResolver)
        {
            if (!configurationResolver.IsModernAuthentication)
            {
                return null;
            }

            return new GraphServiceWriter(configurationResolver);
        }
    }
}
