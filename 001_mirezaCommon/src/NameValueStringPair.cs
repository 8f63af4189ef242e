#region Using Directives

using System;

using Newtonsoft.Json;

#endregion

namespace mireza.Common {
    /// <summary>
    /// Represents a Name and Value in a NameValue Pair
    /// </summary>
    [Serializable]
    public class NameValueStringPair : IComparable, IComparable<NameValueStringPair>, IEquatable<NameValueStringPair> {

        /// <summary>
        /// Instantiates a new <see cref="NameValueStringPair" /> instance.
        /// </summary>
        public NameValueStringPair() {
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public string Value { get; set; }

        /// <summary>
        /// Compares to.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns></returns>
        public int CompareTo(object obj) {
            // Objects of any other type fail the cast.
            return CompareTo((NameValueStringPair)obj);
        }

        /// <summary>
        /// Compares to.
        /// </summary>
        /// <param name="that">The that.</param>
        /// <returns></returns>
        public int CompareTo(NameValueStringPair that) {
            // Null names sort before every named pair, so the order is null, "a", "b".
            if ((this.Name == null) && (that.Name == null)) return 0;
            if ((this.Name == null) && (that.Name != null)) return -1;
            if ((this.Name != null) && (that.Name == null)) return 1;
            // Uses the current culture's string ordering, so sort order can differ between
            // cultures.
            return this.Name.CompareTo(that.Name);
        }

        /// <summary>
        /// Equalses the specified that.
        /// </summary>
        /// <param name="that">The that.</param>
        /// <returns></returns>
        public bool Equals(NameValueStringPair that) {
            // Only the name counts and Value is ignored. The match is case-sensitive, and a null
            // name never equals anything, not even another null name, although CompareTo ranks two
            // null names as the same.
            return (this.Name != null && that.Name != null && this.Name.Equals(that.Name));
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString() {
            return this.Name;
        }

    }
}
