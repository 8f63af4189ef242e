/*
 * Declares a lookup that returns a host name taken from metadata.
 */
namespace PoweredBy.Domain.Flamingo;

public interface ICloudHostNameResolver
{
    string GetHostNameFromMetadata();
}
