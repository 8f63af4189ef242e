/*
 * Wraps a single untyped value whose property is marked to serialize as a blob. Its own Save, Load
 * and Delete overrides all throw NotImplementedException. The parameterless constructor sets no
 * configuration, user or accessor.
 */
using mireza.Common;
using System;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Bytes value storable
    /// </summary>
    public class InternalBinaryValue : InternalBase
    {
        private object _value;

        public InternalBinaryValue() { }

        [SerializeAs(SerializeAsType.Blob)]
        public virtual object Value
        {
            get => _value; set => _value = value;
        }

        public override bool Save()
        {
            throw new NotImplementedException(nameof(InternalBinaryValue));
        }

        public override bool Save(bool allowUpdate)
        {
            throw new NotImplementedException(nameof(InternalBinaryValue));
        }

        public override bool Load(string id)
        {
            throw new NotImplementedException(nameof(InternalBinaryValue));
        }

        public override void Delete(string id)
        {
            throw new NotImplementedException(nameof(InternalBinaryValue));
        }
    }

    public class InternalBinaryValueCaseInsensitive : InternalBinaryValue
    {
        public InternalBinaryValueCaseInsensitive() : base() { }

        /// <summary>
        /// The only difference from the parent is the third true argument on the PrimaryKey
        /// attribute for Id.
        /// </summary>
        [PrimaryKey(true, false, true)]
        public override string Id { get => base.Id; set => base.Id = value; }
    }
}
