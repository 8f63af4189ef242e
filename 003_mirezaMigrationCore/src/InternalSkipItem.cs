namespace mireza.Migration.Core
{
    /// <summary>
    /// Item to be skipped.
    /// </summary>
    public class InternalSkipItem : InternalValueBase
    {
        /// <summary>
        /// The id is supplied by the caller, not generated, so loading looks up exactly that id.
        /// </summary>
        public InternalSkipItem(Configuration configuration, string userId, string id) : base(configuration, userId)
        {
            _id = id;
        }

        /// <summary>
        /// Load the item by its own id.
        /// </summary>
        public bool Load()
        {
            // Fails the same way as Load(string) when no record exists for this id.
            return Load(_id);
        }
    }
}
