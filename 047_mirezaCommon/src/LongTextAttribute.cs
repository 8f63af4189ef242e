/*
 * An attribute carrying one boolean, set by the constructor and writable later; with no
 * AttributeUsage it can be applied to any target.
 */
using System;

namespace mireza.Common
{

    public class LongTextAttribute : Attribute
    {
        private bool _longText;

        public LongTextAttribute(bool longText)
        {
            LongText = longText;
        }

        public bool LongText
        {
            get => _longText;
            set => _longText = value;
        }
    }
}
