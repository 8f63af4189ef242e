namespace PoweredBy.Web.Models.Connections
{
    using System.Collections.Generic;

    /// <summary>
    /// A group connection instance
    /// </summary>
    public class PlatformGroup
    {
        /// <summary>
        /// Initializes a new instance of the PlatformGroup class.
        /// </summary>
        public PlatformGroup()
        {
        }

        /// <summary>
        /// Get or set the platform items in the group.
        /// </summary>
        public List<PlatformItem> PlatformItems { get; set; } = new List<PlatformItem>();

        /// <summary>
        /// Get or set the group name of the platfom.
        /// </summary>
        public string PlatformName { get; set; }
    }

    /// <summary>
    /// A connection instance instance
    /// </summary>
    public class PlatformItem
    {
        /// <summary>
        /// PlatformIds holds several ids for one item while Id holds one; nothing here keeps them
        /// consistent.
        /// </summary>
        public PlatformItem()
        {
        }

        /// <summary>
        /// Get or set the name of the platform
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Get or set the url for the platform
        /// </summary>
        public string ImageUrl { get; set; }

        /// <summary>
        /// Get or set the id for the platform
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Get or set the group which this platform belongs to.
        /// </summary>
        public string PlatformGroup { get; set; }

        /// <summary>
        /// Get or set the route for the connection, i.e Dropbox, Exchange, GSuite etc
        /// </summary>
        public string PlatformRoute { get; set; }

        /// <summary>
        /// Get or set the platform id.
        /// </summary>
        public int[] PlatformIds { get; set; }

        /// <summary>
        /// Get or set the display sort order for the platform.
        /// </summary>
        public int SortOrder { get; set; }
    }
}
