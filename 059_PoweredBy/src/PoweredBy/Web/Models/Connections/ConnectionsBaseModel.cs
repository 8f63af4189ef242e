namespace PoweredBy.Web.Models.Connections
{
    using System;
    using System.Collections.Generic;
    using mireza.Common;
    using mireza.Migration.Core;

    /// <summary>
    /// Shared shape for source and destination connections; PlatformID stays an int here and each
    /// subclass reads it against its own platform enum.
    /// </summary>
    public class ConnectionsBaseModel : IConnectionsBase
    {
        public ConnectionsBaseModel()
        {
            // Domain starts as an empty string, so it is never null on a freshly constructed
            // model.
            this.ConnectionType = default(PlatformConnectionType);
            this.Domain = string.Empty;
        }

        public PlatformConnectionType ConnectionType
        {
            get; set;
        }

        /// <summary>
        /// Computed on every read, so the display name always follows ConnectionType.
        /// </summary>
        public string PlatformConnectionTypeName => EnumNameConverter.GetDescription(typeof(PlatformConnectionType), this.ConnectionType);

        public int Id
        {
            get; set;
        }

        public int PlatformID
        {
            get; set;
        }

        public string Domain
        {
            get; set;
        }

        public string Name
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the number of projects currently using this connection
        /// </summary>
        public int NumberOfConnectedProjects { get; set; }

        public PlatformConnectionStatus TestStatus
        {
            get; set;
        }

        public string PlatformConnectionTestStateName => EnumNameConverter.GetDescription(typeof(PlatformConnectionStatus), this.TestStatus);

        /// <summary>
        /// Gets or sets a list of current tags for the connection.
        /// </summary>
        public IEnumerable<string> Tags
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the datetime of when the connection was created.
        /// </summary>
        public DateTime CreatedOn
        {
            get; set;
        }

        /// <summary>
        /// Gets the list of tags as a joined string, used for filtering in the gui
        /// </summary>
        public string AllTags
        {
            get
            {
                if (this.Tags != null)
                {
                    // Tags are joined with spaces for text filtering in the page, so a tag
                    // containing a space cannot be told apart from two tags.
                    return string.Join(" ", this.Tags);
                }

                // Null Tags give an empty string, so the filter text is never null.
                return string.Empty;
            }
        }
    }
}
