/*
 * Property attribute whose Value is always true and which records a case-sensitivity flag that
 * defaults to false; IsCaseSensitive is virtual, so subclasses can derive it differently.
 */
namespace PoweredBy.Domain.Attributes
{
    using System;

    [AttributeUsage(AttributeTargets.Property)]
    public class IsHashedAttribute : Attribute
    {
        public IsHashedAttribute() : this(false)
        {
        }

        /// <summary>
        /// A call with no arguments binds to the parameterless constructor rather than this one,
        /// and that constructor passes false anyway.
        /// </summary>
        public IsHashedAttribute(bool isCaseSensitive = false)
        {
            this.IsCaseSensitiveValue = isCaseSensitive;
        }

        public bool Value => true;

        public virtual bool IsCaseSensitive => this.IsCaseSensitiveValue;

        protected bool IsCaseSensitiveValue { get; set; }
    }
}
