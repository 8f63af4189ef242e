/*
 * Short type names in the form Type.Name reports them, for comparing types by string.
 */
using System;

namespace mireza.Common
{
    public static class TypeNames
    {
        public const string TypeNameString = "String";
        public const string TypeNameException = "Exception";
        public const string TypeNameInt32 = "Int32";
        public const string TypeNameInt64 = "Int64";
        public const string TypeNameBoolean = "Boolean";
        /// <summary>
        /// Type.Name uses CLR names, so float is Single, and generic types carry a backtick and
        /// arity: List&lt;T&gt; is List`1 and Dictionary&lt;TKey,TValue&gt; is Dictionary`2.
        /// </summary>
        public const string TypeNameFloat = "Single";
        public const string TypeNameDouble = "Double";
        public const string TypeNameDateTime = "DateTime";
        public const string TypeNameGuid = "Guid";
        public const string TypeNameByteArray = "Byte[]";
        public const string TypeNameList = "List`1";
        public const string TypeNameDictionary = "Dictionary`2";
        public const string TypeNameItemAttachment = "ItemAttachment";
        public const string TypeNameObject = "Object";
    }
}
