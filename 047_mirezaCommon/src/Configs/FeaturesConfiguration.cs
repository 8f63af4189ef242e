namespace mireza.Common.Configs
{
    /// <summary>
    /// Feature switches of one worker run, given by its start options.
    /// </summary>
    public class FeaturesConfiguration : IFeaturesConfiguration
    {
        public FeaturesConfiguration(bool featureFailureItemsRetryEnabled)
        {
            FeatureFailureItemsRetryEnabled = featureFailureItemsRetryEnabled;
        }

        public bool FeatureFailureItemsRetryEnabled { get; }
    }
}
