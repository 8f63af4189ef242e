namespace mireza.Common
{
    /// <summary>
    /// Where the installation's instance id is read from: the registry or the platform database.
    /// </summary>
    public enum InstanceIdSource
    {
        Registry,
        Database
    }
}
