using Redemption;

namespace CloudConfig.Loaders
{
    /// <summary>
    /// Creates the Redemption session that reads the default account of older Outlook versions.
    /// </summary>
    public static class RedemptionLoader
    {
        public static RDOSession new_RDOSession()
        {
            return new RDOSession();
        }
    }
}
