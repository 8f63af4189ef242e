/*
 * Represents a nickname value. It gets a fresh GUID as its Id and a null user id, and its
 * ExtraInfo always reads empty.
 */
using System;

namespace mireza.Migration.Core
{
    public class InternalNickname : InternalValueBase, IBasicInternalItem
    {
        [Common.NotPersistable]
        public string ExtraInfo
        {
            get => string.Empty;
            // Assigning ExtraInfo throws NotSupportedException, so code that copies ExtraInfo
            // across IBasicInternalItem types must skip nicknames.
            set => throw new NotSupportedException("This property doesn't exists");
        }

        public InternalNickname(Configuration configuration) : base(configuration, null)
        {
            this.Id = System.Guid.NewGuid().ToString();
        }
    }
}
