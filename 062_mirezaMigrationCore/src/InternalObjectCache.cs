/*
 * Stores one cached value as a long-text string under a fresh GUID Id. Both configured
 * constructors end in the two-argument one, which passes its name argument to InternalBase and
 * then generates the Id.
 */
using mireza.Common;

namespace mireza.Migration.Core
{
    public class InternalObjectCache : InternalBase
    {
        private string m_value = string.Empty;

        public InternalObjectCache()
        {

        }

        /// <summary>A cache entry under no name; callers set UserId and Id themselves.</summary>
        public InternalObjectCache(Configuration configuration) : this(configuration, null)
        {
        }

        public InternalObjectCache(Configuration configuration, string name) : base(configuration, name)
        {
            this.Id = System.Guid.NewGuid().ToString();
        }

        [LongText(true)]
        public string Value { get => m_value; set => m_value = value; }
    }
}
