using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common.Interfaces;

namespace mireza.Migration.SharePoint.O365Group
{
    /// <summary>
    /// Factory class for graph services
    /// </summary>
    public class GraphServiceFactory : IGraphServiceFactory
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public GraphServiceFactory()
		{
		}

		/// <summary>
		/// Reader Service 
		/// </summary>
		/// <param name="configurationResolver"></param>
		/// <returns></returns>
		public IGraphServiceReader CreateServiceReader(IConfigurationResolver configurationResolver)
		{
			// Callers get null, not an exception, without modern authentication and must check for
			// it before use.
			if (!configurationResolver.IsModernAuthentication)
			{
				return null;
			}

			return new GraphServiceReader(configurationResolver);
		}

		/// <summary>
		/// Writer Service
		/// </summary>
		/// <param name="configurationResolver"></param>
		/// <returns></returns>
		public IGraphServiceWriter CreateServiceWriter(IConfigurationResolver configurationResolver)
		{
			if (!configurationResolver.IsModernAuthentication)
			{
				return null;
			}

			return new GraphServiceWriter(configurationResolver);
		}

		/// <summary>
		/// Add the access token to the cache.
		/// </summary>
		/// <param name="configurationResolver"></param>
		public void InitialiseServiceToken(IConfigurationResolver configurationResolver)
		{
			if (!configurationResolver.IsModernAuthentication)
			{
				return;
			}

			// Built only for its side effect of placing the access token in the cache; the object
			// itself is discarded.
			new ModernAuthentication(configurationResolver);
		}
	}
}
