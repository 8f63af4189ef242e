namespace mireza.Migration.Google.PeopleApi
{
    /// <summary>
    /// The Google group identifier. https://developers.google.com/people/api/rest/v1/ContactGroupResponse
    /// </summary>
    public class GoogleGroupIdentifier
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the resource name.
        /// </summary>
        /// <value>
        /// The resource name.
        /// </value>
        public string ResourceName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is system group.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is system group; otherwise, <c>false</c>.
        /// </value>
        public bool IsSystemGroup { get; set; }
    }
}
