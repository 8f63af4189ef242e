/*
 * Describes an extended MAPI property by its property-set GUID, its name and a type name, all as
 * unvalidated strings; ExtendedMapiPropertyDefinitions supplies the usual values.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace mireza.Common
{
    [DebuggerDisplay("Guid = {Guid}, Name = {Name}, Type = {Type}")]
    public class ExtendedMapiPropertyName
    {
        private string _Guid;
        private string _Name;
        private string _Type;

        public ExtendedMapiPropertyName()
        {
        }

        public string Guid
        {
            get => _Guid;
            set => _Guid = value;
        }

        public string Name
        {
            get => _Name;
            set => _Name = value;
        }

        /// <summary>
        /// Type holds a type-name string such as "Integer", not a .NET Type.
        /// </summary>
        public string Type
        {
            get => _Type;
            set => _Type = value;
        }
    }
}
