/*
 * Declares an attribute with no data that serves only as a marker.
 */
using System;

namespace PoweredBy.Domain.Attributes
{
    public class ComplexMapPropertyAttribute : Attribute
    {
        public ComplexMapPropertyAttribute() { }
    }
}
