/*
 * Holds a platform display name and an image value, both set once in the constructor through
 * private setters and then exposed read-only; null values are stored unchanged.
 */
namespace PoweredBy.Domain.Platforms;

public class MigrationPlatformInfo
{
    private string _name;
    private string _platformImage;

    public MigrationPlatformInfo(string name, string platformImage)
    {
        SetName(name);
        SetPlatformImage(platformImage);
    }

    public string Name => _name;

    private void SetName(string name)
    {
        _name = name;
    }

    public string PlatformImage => _platformImage;

    private void SetPlatformImage(string name)
    {
        _platformImage = name;
    }
}
