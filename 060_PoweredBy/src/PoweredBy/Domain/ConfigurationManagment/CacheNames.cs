namespace PoweredBy.Domain.ConfigurationManagment
{
    /// <summary>
    /// Prefixes of the keys the domain layer keeps in the shared cache provider.
    /// </summary>
    public static class CacheNames
    {
        public const string Configuration = "Configuration";
    }
}
