using mireza.Common;
using mireza.Migration.Core;

namespace mireza.Migration.ExchangeWS.O365Group
{
    /// <summary>
    ///     Exposes Service Factory Methods for Office 365 Groups Service Reader/Writer
    /// </summary>
    public class GraphServiceFactory : IGraphServiceFactory
    {
        /// <summary>
        /// Shared by every reader, writer and token initialiser this factory creates.
        /// </summary>
        private readonly Configuration _configuration;

        /// <summary>
        ///     Constructor class GraphServiceFactory
        /// </summary>
        public GraphServiceFactory(Configuration configuration)
        {
            // Checked once here so the Create methods can pass the configuration on without
            // further null checks.
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            _configuration = configuration;
        }

        /// <summary>
        ///     Initializes Service Reader using Factory
        /// </summary>
        /// <param name="graphServiceInitArgs">Service Initialisation Argument</param>
        /// <returns>Returns Factory instance</returns>
        public IGraphServiceReader CreateServiceReader(GraphServiceInitArgs graphServiceInitArgs)
        {
            // Returns a new reader on each call; no instance is cached or reused.
            return new GraphServiceReader(_configuration, graphServiceInitArgs);
        }

        /// <summary>
        ///     Initializes Service Writer using Factory
        /// </summary>
        /// <param name="graphServiceInitArgs">Service Initialisation Argument</param>
        /// <returns>Returns Factory instance</returns>
        public IGraphServiceWriter CreateServiceWriter(GraphServiceInitArgs graphServiceInitArgs)
        {
            // Returns a new writer on each call, built from the same configuration as the readers.
            return new GraphServiceWriter(_configuration, graphServiceInitArgs);
        }

        /// <summary>
        ///     Initialise Service Token
        /// </summary>
        /// <param name="graphServiceInitArgs">Service Initialisation Argument</param>
        public void InitialiseServiceToken(GraphServiceInitArgs graphServiceInitArgs)
        {
            // The initialiser is constructed for its constructor's effects only; the instance is
            // discarded immediately.
            new ServiceTokenInitializer(_configuration, graphServiceInitArgs);
        }
    }
}
