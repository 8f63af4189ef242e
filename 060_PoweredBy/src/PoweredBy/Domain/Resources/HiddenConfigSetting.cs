namespace mireza.Migration.Core.HiddenConfigSettings
{
    /// <summary>
    /// One setting of a configuration model that is hidden for a source and destination platform
    /// pair (the property carries IgnoreForPlatform for one of them).
    /// </summary>
    public class HiddenConfigSetting
    {
        public string ModelName { get; set; }
        public string PropertyName { get; set; }
    }
}
