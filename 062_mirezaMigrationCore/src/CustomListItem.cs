using System.Collections.Generic;

namespace mireza.Migration.Core
{
    public class CustomListItem
    {
        /// <summary>
        /// Starts with an empty field dictionary so callers can add entries without a null check.
        /// </summary>
        public CustomListItem()
        {
            Fields = new Dictionary<string, object>();
        }
        /// <summary>
        ///     Item Id (Key)
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        ///     Other Fields (e.g. Title, LastModifiedDate)
        /// </summary>
        public Dictionary<string, object> Fields { get; set; }
    }
}
