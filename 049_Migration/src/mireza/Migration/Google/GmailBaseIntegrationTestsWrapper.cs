/*
 * Exposes GMailRequestBase's QueryFeed to outside callers through a nested subclass that is built
 * with a given configuration and IGMailService, and forwards each query to it.
 */
namespace mireza.Migration.Google
{
    using mireza.Migration.Core;
    using global::Google.GData.Client;

    public class GmailBaseIntegrationTestsWrapper
    {
        private TestFeedReader feedReader;

        public GmailBaseIntegrationTestsWrapper(
            Configuration configuration,
            IGMailService service)
        {
            this.feedReader = new TestFeedReader(configuration, service);
        }

        public AbstractFeed MakeQueryPublic(FeedQuery query)
        {
            return this.feedReader.ReadFeed(query);
        }

        /// <summary>
        /// Subclassing is what gives ReadFeed access to QueryFeed on the base class.
        /// </summary>
        internal sealed class TestFeedReader : GMailRequestBase
        {
            public TestFeedReader(Configuration configuration, IGMailService service)
                : base(configuration)
            {
                // The service is set in the constructor, before any ReadFeed call can happen.
                this.SetGMailService(service);
            }

            public AbstractFeed ReadFeed(FeedQuery query)
            {
                return this.QueryFeed(query);
            }
        }
    }
}
