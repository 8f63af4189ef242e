namespace mireza.Migration.Core
{
    /// <summary>
    /// Which database file a stored type lives in (DbContext maps each type to one).
    /// </summary>
    public enum DbContextLocation
    {
        AuthCache,
        CentralFailedItems,
        CentralHistory,
        CentralisedObject,
        DictionaryCache,
        DocumentMapping,
        DocumentRecord,
        DocumentRecordPersistent,
        DomainDictionaryCache,
        EnvironmentScan,
        EnvironmentScanEmailStatistics,
        EnvironmentScanFileCustomData,
        EnvironmentScanFileStatistics,
        EnvironmentScanUniqueFileStatistics,
        EnvironmentScanUniqueFolderStatistics,
        FailedItemRetry,
        FailedResultsCache,
        FileData,
        History,
        HistoryCache,
        PersistentHistory,
        Results,
        SecureCacheData,
        SecureData,
        Statistics,
        SystemAddressBook
    }
}
