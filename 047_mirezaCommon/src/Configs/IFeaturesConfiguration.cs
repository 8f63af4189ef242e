/*
 * Read-only switches telling callers whether two optional features are turned on.
 */
namespace mireza.Common.Configs
{
    public interface IFeaturesConfiguration
    {
        bool FeatureFailureItemsRetryEnabled { get; }

        bool FeatureDummyPlatformEnabled { get; }
    }
}
