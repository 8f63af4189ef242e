/*
 * Attribute for fields, at most one per field, that wraps a name and an image into a
 * MigrationPlatformInfo; PlatformsConverter reads it by reflection from SourcePlatform and
 * DestinationPlatform members.
 */
using System;

namespace PoweredBy.Domain.Platforms;

[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
public class PlatformAttribute : Attribute
{
    private MigrationPlatformInfo _platformInfo;
    public PlatformAttribute(string name, string platformImage)
    {
        SetPlatformInfo(new MigrationPlatformInfo(name, platformImage));
    }

    public MigrationPlatformInfo PlatformInfo => _platformInfo;

    private void SetPlatformInfo(MigrationPlatformInfo platformInfo)
    {
        _platformInfo = platformInfo;
    }
}
