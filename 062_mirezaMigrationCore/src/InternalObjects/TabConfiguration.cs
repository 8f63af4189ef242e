/*
 * Stores four strings for a tab's setup: an entity identifier and three URLs, each behind a plain
 * get/set property.
 */
namespace mireza.Migration.Core.InternalObjects
{
    /// <summary>
    /// All four values start null. The URLs are kept as strings rather than Uri objects, so any
    /// text is accepted unchanged and nothing is parsed or checked.
    /// </summary>
    public class TabConfiguration
    {
        private string entityIdValue;

        private string contentUrlValue;

        private string websiteUrlValue;

        private string removeUrlValue;

        public TabConfiguration()
        {
        }

        public string EntityId
        {
            get
            {
                return this.entityIdValue;
            }
            set
            {
                this.entityIdValue = value;
            }
        }

        public string ContentUrl
        {
            get
            {
                return this.contentUrlValue;
            }
            set
            {
                this.contentUrlValue = value;
            }
        }

        public string WebsiteUrl
        {
            get
            {
                return this.websiteUrlValue;
            }
            set
            {
                this.websiteUrlValue = value;
            }
        }

        public string RemoveUrl
        {
            get
            {
                return this.removeUrlValue;
            }
            set
            {
                this.removeUrlValue = value;
            }
        }
    }
}
