/*
 * Adds to its base only a new GUID Id per instance and an ExtraInfo that reads empty and rejects
 * writes.
 */
using System;

namespace mireza.Migration.Core
{
    public class InternalPopSettings : InternalValueBase, IBasicInternalItem
    {
        public InternalPopSettings(Configuration configuration) : base(configuration, null)
        {
            this.Id = Guid.NewGuid().ToString();
        }

        [mireza.Common.NotPersistable]
        public String ExtraInfo { get => string.Empty; set => throw new NotSupportedException(); }
    }
}
