/*
 * Record that holds an arbitrary object Value, serialized as JSON for storage, under a long-text
 * primary key Id. The parameterless constructor sets no configuration or accessor. Save,
 * Save(bool), Load and Delete throw NotImplementedException here, so only the inherited Exists
 * remains callable.
 */
using System;
using mireza.Common;
using JetBrains.Annotations;

namespace mireza.Migration.Core
{
    public class InternalBinaryValue : InternalBase, IInternalBinaryValue
    {
        /// <summary>
        /// The override adds the LongText attribute and allows a null Id.
        /// </summary>
        [CanBeNull]
        [PrimaryKey(true, false, false)]
        [LongText(true)]
        public override string Id
        {
            get;
            set;
        }

        [CanBeNull]
        [SerializeAs(SerializeAsType.Json)]
        public virtual object Value
        {
            get;
            set;
        }

        public InternalBinaryValue() : base()
        {
        }

        public override bool Save()
        {
            throw new NotImplementedException();
        }

        public override bool Save(bool allowUpdate)
        {
            throw new NotImplementedException();
        }

        public override bool Load(string id)
        {
            throw new NotImplementedException();
        }

        public override void Delete(string id)
        {
            throw new NotImplementedException();
        }
    }
}
