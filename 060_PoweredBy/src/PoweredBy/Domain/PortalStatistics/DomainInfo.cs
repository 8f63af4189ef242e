/*
 * Mutable property bag describing one domain in portal statistics: throughput averages,
 * per-platform counts, limits, timestamps and feature flags. Each property is a plain get/set over
 * a backing field with no validation and no derived values, so keeping fields consistent with one
 * another is up to whoever fills the object. Strings and lists start empty rather than null, and
 * numbers and flags start at zero and false.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace PoweredBy.Domain.PortalStatistics;

public class DomainInfo
{
    /// <summary>
    /// Averages are stored as given; nothing here computes them from the unique totals further
    /// down.
    /// </summary>
    private double _averageItemsSec;
    public double AverageItemsSec
    {
        get => _averageItemsSec;
        set => _averageItemsSec = value;
    }

    private double _averageKbSec;
    public double AverageKbSec
    {
        get => _averageKbSec;
        set => _averageKbSec = value;
    }

    /// <summary>
    /// Nothing here keeps Count equal to the sum of the per-platform counts that follow, and
    /// MaxCount is not enforced against it.
    /// </summary>
    private int _count;
    public int Count
    {
        get => _count;
        set => _count = value;
    }

    private int _countGoogle;
    public int CountGoogle
    {
        get => _countGoogle;
        set => _countGoogle = value;
    }

    private int _countGoogleVault;
    public int CountGoogleVault
    {
        get => _countGoogleVault;
        set => _countGoogleVault = value;
    }

    private int _countOffice365;
    public int CountOffice365
    {
        get => _countOffice365;
        set => _countOffice365 = value;
    }

    private int _countDropbox;
    public int CountDropbox
    {
        get => _countDropbox;
        set => _countDropbox = value;
    }
    private int _countExchangeOnlineArchive;
    public int CountExchangeOnlineArchive
    {
        get => _countExchangeOnlineArchive;
        set => _countExchangeOnlineArchive = value;
    }

    /// <summary>
    /// Azure, Amazon and Google Cloud storage each have two independent counters: this set and the
    /// Source-suffixed set below.
    /// </summary>
    private int _countAzureStorage;
    public int CountAzureStorage
    {
        get => _countAzureStorage;
        set => _countAzureStorage = value;
    }

    private int _countAmazonStorage;
    public int CountAmazonStorage
    {
        get => _countAmazonStorage;
        set => _countAmazonStorage = value;
    }

    private int _countGoogleCloudStorage;
    public int CountGoogleCloudStorage
    {
        get => _countGoogleCloudStorage;
        set => _countGoogleCloudStorage = value;
    }

    /// <summary>
    /// Source-suffixed counterparts of the storage counters above, set separately and never
    /// combined with them here.
    /// </summary>
    private int _countAzureStorageSource;
    public int CountAzureStorageSource
    {
        get => _countAzureStorageSource;
        set => _countAzureStorageSource = value;
    }

    private int _countAmazonStorageSource;
    public int CountAmazonStorageSource
    {
        get => _countAmazonStorageSource;
        set => _countAmazonStorageSource = value;
    }

    private int _countGoogleCloudStorageSource;
    public int CountGoogleCloudStorageSource
    {
        get => _countGoogleCloudStorageSource;
        set => _countGoogleCloudStorageSource = value;
    }

    private string _country = string.Empty;
    public string Country
    {
        get => _country;
        set => _country = value;
    }

    /// <summary>
    /// Stored as a string, not System.Guid, and the property named Guid hides that type name inside
    /// this class, so code here would need to qualify System.Guid to use it.
    /// </summary>
    private string _guid = string.Empty;
    public string Guid
    {
        get => _guid;
        set => _guid = value;
    }

    /// <summary>
    /// Created, LastMigration and Expires are plain long values; this class fixes no unit or epoch
    /// for them.
    /// </summary>
    private long _created;
    public long Created
    {
        get => _created;
        set => _created = value;
    }

    /// <summary>
    /// DestinationTypes and SourceTypes both start as empty lists, and their setters accept null,
    /// which would replace that default.
    /// </summary>
    private List<string> _destinationTypes = new List<string>();
    public List<string> DestinationTypes
    {
        get => _destinationTypes;
        set => _destinationTypes = value;
    }

    private string _friendlyName = string.Empty;
    public string FriendlyName
    {
        get => _friendlyName;
        set => _friendlyName = value;
    }

    /// <summary>
    /// ItemSuccessPercentage and PercentageCompletion are not range-checked, so their scale depends
    /// on the code that sets them.
    /// </summary>
    private double _itemSuccessPercentage;
    public double ItemSuccessPercentage
    {
        get => _itemSuccessPercentage;
        set => _itemSuccessPercentage = value;
    }

    private long _lastMigration;
    public long LastMigration
    {
        get => _lastMigration;
        set => _lastMigration = value;
    }

    private int _maxCount;
    public int MaxCount
    {
        get => _maxCount;
        set => _maxCount = value;
    }

    private string _name = string.Empty;
    public string Name
    {
        get => _name;
        set => _name = value;
    }

    private double _percentageCompletion;
    public double PercentageCompletion
    {
        get => _percentageCompletion;
        set => _percentageCompletion = value;
    }

    private List<string> _sourceTypes = [];
    public List<string> SourceTypes
    {
        get => _sourceTypes;
        set => _sourceTypes = value;
    }

    private long _uniqueTotalItems;
    public long UniqueTotalItems
    {
        get => _uniqueTotalItems;
        set => _uniqueTotalItems = value;
    }

    private long _uniqueTotalKb;
    public long UniqueTotalKb
    {
        get => _uniqueTotalKb;
        set => _uniqueTotalKb = value;
    }

    /// <summary>
    /// CapSize, CapEnabled and CapOverride are stored independently; no logic in this class
    /// combines them into an effective limit.
    /// </summary>
    private long _capSize;
    public long CapSize
    {
        get => _capSize;
        set => _capSize = value;
    }
    /// <summary>
    /// Without an access modifier, this field defaults to private, the same as the others.
    /// </summary>
    bool _capEnabled;
    public bool CapEnabled
    {
        get => _capEnabled;
        set => _capEnabled = value;
    }

    private bool _capOverride;
    public bool CapOverride
    {
        get => _capOverride;
        set => _capOverride = value;
    }

    private long _expires;
    public long Expires
    {
        get => _expires;
        set => _expires = value;
    }

    /// <summary>
    /// Unlimited is kept apart from the cap fields; nothing here makes one override the other.
    /// </summary>
    private bool _unlimited;
    public bool Unlimited
    {
        get => _unlimited;
        set => _unlimited = value;
    }

    private bool _archive;
    public bool Archive
    {
        get => _archive;
        set => _archive = value;
    }

    private bool _backup;
    public bool Backup
    {
        get => _backup;
        set => _backup = value;
    }

    /// <summary>
    /// A flag like the others, with no effect on any other property of this class.
    /// </summary>
    private bool _progressStatsEnabled;
    public bool ProgressStatsEnabled
    {
        get => _progressStatsEnabled;
        set => _progressStatsEnabled = value;
    }
}
