namespace mireza.Common.Configs
{
    /// <summary>
    /// Feature switches of one worker run, given by its start options.
    /// </summary>
    public class FeaturesConfiguration : IFeaturesConfiguration
    {
        public FeaturesConfiguration(bool featureFailureItemsRetryEnabled, bool featureDummyPlatformEnabled = false)
        {
            FeatureFailureItemsRetryEnabled = featureFailureItemsRetryEnabled;
            FeatureDummyPlatformEnabled = featureDummyPlatformEnabled;
        }

        public bool FeatureFailureItemsRetryEnabled { get; }

        /// <summary>
        /// Test platform switch (off unless the service's feature toggles turn it on).
        /// </summary>
        public bool FeatureDummyPlatformEnabled { get; }
    }
}
