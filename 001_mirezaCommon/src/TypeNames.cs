/*
 * String constants that match .NET type names. These are short names, not namespace-qualified
 * ones.
 */
namespace mireza.Common {
  public static class TypeNames {
    public const string TypeNameString = "String";
    public const string TypeNameException = "Exception";
    public const string TypeNameInt32 = "Int32";
    public const string TypeNameInt64 = "Int64";
    public const string TypeNameBoolean = "Boolean";
    /// <summary>
    /// float's .NET type name is Single, so this constant is "Single".
    /// </summary>
    public const string TypeNameFloat = "Single";
    public const string TypeNameDouble = "Double";
    public const string TypeNameDateTime = "DateTime";
    public const string TypeNameGuid = "Guid";
    public const string TypeNameByteArray = "Byte[]";
    /// <summary>
    /// Generic type names carry a backtick and their type-argument count, so List&lt;T&gt; appears
    /// as "List`1" and Dictionary&lt;K,V&gt; as "Dictionary`2".
    /// </summary>
    public const string TypeNameList = "List`1";
    public const string TypeNameDictionary = "Dictionary`2";
  }
}
