namespace mireza.Common.Models
{
    /// <summary>
    /// One entry of a configuration's named cache: the value stored under a key of the cache
    /// that Description names.
    /// </summary>
    public class ConfigSubCacheModel
    {
        public string Key { get; set; }

        public string Value { get; set; }

        public string Description { get; set; }
    }
}
