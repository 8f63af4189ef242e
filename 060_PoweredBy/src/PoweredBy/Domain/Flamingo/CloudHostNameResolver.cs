/*
 * Host name resolver whose lookup always returns null and reads no metadata.
 */
namespace PoweredBy.Domain.Flamingo {
    public class CloudHostNameResolver : ICloudHostNameResolver {
        public CloudHostNameResolver() {
        }
        public string GetHostNameFromMetadata() {
            return null;
        }
    }
}
