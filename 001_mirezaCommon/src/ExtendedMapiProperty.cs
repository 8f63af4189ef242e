/*
 * Holds one extended MAPI property as a name descriptor plus a value, both freely settable with no
 * validation.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace mireza.Common
{
    [DebuggerDisplay("Guid = {PropertyName.Guid}, Name = {PropertyName.Name}, Value = {Value}")]
    public class ExtendedMapiProperty
    {
        private ExtendedMapiPropertyName _PropertyName;
        private Object _Value;

        public ExtendedMapiProperty()
        {
        }

        public ExtendedMapiPropertyName PropertyName
        {
            get => _PropertyName;
            set => _PropertyName = value;
        }

        /// <summary>
        /// The value is typed as object, and nothing checks it against the type name in
        /// PropertyName.Type.
        /// </summary>
        public object Value
        {
            get => _Value;
            set => _Value = value;
        }
    }
}
