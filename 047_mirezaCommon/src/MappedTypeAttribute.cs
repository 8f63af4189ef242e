/*
 * A class-only attribute that pairs two Type values, both set by the constructor and changeable
 * afterwards.
 */
using System;

namespace mireza.Common
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MappedTypeAttribute : Attribute
    {
        public MappedTypeAttribute(Type mappedType, Type interfaceType)
        {
            MappedType = mappedType;
            InterfaceType = interfaceType;
        }

        public Type MappedType { get; set; }

        public Type InterfaceType { get; set; }
    }
}
