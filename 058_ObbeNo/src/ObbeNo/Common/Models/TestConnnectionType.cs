/*
 * Which side a connection test covers: source, destination, or both.
 */
namespace MelveVia.Grpc.Common.Models.Enums
{
    public enum TestConnnectionType
    {
        Source, Destination,
        All
    }
}
