using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Box.Models
{
    /// <summary>
    /// Contains definitions for each of the fields in a Box Folder Collection object.
    /// </summary>
    /// <remarks>
    /// <see href="https://developer.box.com/reference#list-folder-items"/>
    /// </remarks>
    public abstract class BoxCollection
    {
        /// <summary>
        /// A 'total_count' object.
        /// </summary>
        public const string FieldTotalCount = "total_count";

        /// <summary>
        /// A 'entries' object.
        /// </summary>
        public const string FieldEntries = "entries";

        /// <summary>
        /// A 'offset' object.
        /// </summary>
        public const string FieldOffset = "offset";

        /// <summary>
        /// A 'limit' object.
        /// </summary>
        public const string FieldLimit = "limit";
    }

    /// <summary>
    /// One page of a list response. Offset and Limit place the page, and TotalCount is the full
    /// count. JSON names come from the base constants. T must be a class with a parameterless
    /// constructor.
    /// </summary>
    public class BoxCollection<T>
        : BoxCollection where T : class, new()
    {
        private int _totalCount;
        private List<T> _entries;
        private int _offset;
        private int _limit;

        /// <summary>
        /// Gets or sets the total count.
        /// </summary>
        /// <value>
        /// The total count.
        /// </value>
        [JsonProperty(BoxCollection.FieldTotalCount)]
        public int TotalCount
        {
            get
            {
                return this._totalCount;
            }

            set
            {
                this._totalCount = value;
            }
        }

        /// <summary>
        /// Gets or sets the entries.
        /// </summary>
        /// <value>
        /// The entries.
        /// </value>
        [JsonProperty(BoxCollection.FieldEntries)]
        public List<T> Entries
        {
            get
            {
                return this._entries;
            }

            set
            {
                this._entries = value;
            }
        }

        /// <summary>
        /// Gets or sets the offset.
        /// </summary>
        /// <value>
        /// The offset.
        /// </value>
        [JsonProperty(BoxCollection.FieldOffset)]
        public int Offset
        {
            get
            {
                return this._offset;
            }

            set
            {
                this._offset = value;
            }
        }

        /// <summary>
        /// Gets or sets the limit.
        /// </summary>
        /// <value>
        /// The limit.
        /// </value>
        [JsonProperty(BoxCollection.FieldLimit)]
        public int Limit
        {
            get
            {
                return this._limit;
            }

            set
            {
                this._limit = value;
            }
        }
    }

    /// <summary>
    /// Context of a conflict error. ToString joins the conflicts with "; ", so Conflicts must be
    /// set.
    /// </summary>
    public class BoxConflictErrorContextInfo
    {
        private IList<BoxError> _conflicts;

        [JsonProperty("conflicts")]
        public IList<BoxError> Conflicts
        {
            get
            {
                return this._conflicts;
            }
            set
            {
                this._conflicts = value;
            }
        }

        public override string ToString()
        {
            return string.Join("; ", Conflicts.Select(x=>x.ToString()));
        }
    }
}
