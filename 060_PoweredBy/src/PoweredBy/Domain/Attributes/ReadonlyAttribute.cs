/*
 * Marker attribute for properties; its Value is the constant string "1" and it carries no other
 * state.
 */
namespace PoweredBy.Domain.Attributes
{
    using System;

    [AttributeUsage(AttributeTargets.Property)]
    public class ReadonlyAttribute : Attribute
    {
        public ReadonlyAttribute()
        {
        }

        public string Value => "1";
    }
}
