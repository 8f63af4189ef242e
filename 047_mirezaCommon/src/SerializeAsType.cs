/*
 * Serialization choices for a value: Default, Binary or Json, valued 0 to 2.
 */
namespace mireza.Common
{
    public enum SerializeAsType
    {
        Default,
        Binary,
        Json
    }
}
