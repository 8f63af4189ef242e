/*
 * Persists the custom fields of one SharePoint list, keyed by an overridden Id that carries the
 * PrimaryKey attribute.
 */
using mireza.Common;

using System.Collections.Generic;

namespace mireza.Migration.Core.InternalObjects
{
    public class InternalSharePointListMetadata : InternalBase
    {
        private string m_id;
        /// <summary>
        /// Not initialised, so CustomFields is null until assigned and callers must check before
        /// enumerating.
        /// </summary>
        private List<InternalSharePointListField> m_customFields;

        public InternalSharePointListMetadata(Configuration configuration, string userId) : base(configuration, userId)
        {
        }

        public InternalSharePointListMetadata()
        {
        }

        [PrimaryKey(true, false)]
        public override string Id
        {
            get => this.m_id;
            set => this.m_id = value;
        }

        public List<InternalSharePointListField> CustomFields
        {
            get => this.m_customFields;
            set => this.m_customFields = value;
        }
    }
}
