namespace PoweredBy.BA.Enums
{
    public enum UpgradeScenario
    {
        /// <summary>
        /// None is the zero value, so an unset field reads as None.
        /// </summary>
        None,
        /// <summary>
        /// Upgrading from SQL Server Primary machine
        /// </summary>
        UpgradeFromSqlServerPrimaryMachine,
        /// <summary>
        /// Upgrading from Secondary machine with SQL Server
        /// </summary>
        UpgradeFromSqlServerSecondaryMachine
    }
}
