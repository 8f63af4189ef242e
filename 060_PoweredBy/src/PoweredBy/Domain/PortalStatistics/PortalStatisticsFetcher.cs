/*
 * Fetches a license's portal statistics as JSON through DomainStatisticsUtil, passing it the
 * configured statistics URL, the license key and the cache provider, and turns that text into a
 * PortalStatistics object using camel-case System.Text.Json options. RangeCount, RawData and Stats
 * are plain settable data classes for the deserializer. Each has a public parameterless
 * constructor and read-write properties over private fields, so JSON members map onto them by
 * camel-cased property name. The fetcher keeps no state besides its two injected dependencies, so
 * calls do not affect one another.
 */
using mireza.Common;
using Microsoft.Extensions.Options;
using PoweredBy.Domain.Settings;
using PoweredBy.Domain.Utils;
using PoweredBy.Common.Utils;
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace PoweredBy.Domain.PortalStatistics
{
  using Localization = PoweredBy.Common.Resources.Strings;  // inside the namespace: PoweredBy.Domain.Localization would hide it outside

  /// <summary>
  /// Both dependencies are required, and the constructor throws ArgumentNullException if either is
  /// null, so GetPortalStatistics uses them without further checks.
  /// </summary>
  public class PortalStatisticsFetcher : IPortalStatisticsFetcher
  {
    private readonly ICacheProvider mCacheProvider;
    private readonly IOptions<ApplicationConfig> mApplicationConfig;

    public PortalStatisticsFetcher(ICacheProvider cacheProvider, IOptions<ApplicationConfig> applicationConfig)
    {
      mCacheProvider = cacheProvider ?? throw new ArgumentNullException(Localization.MissingCacheProvider);
      mApplicationConfig = applicationConfig ?? throw new ArgumentNullException(Localization.MissingApplicationConfig);
    }

    /// <summary> Gets the portal statistics from the cloud plat portal web-service.</summary>
    public PortalStatistics GetPortalStatistics(string licenseKey)
    {
      // This method only supplies the URL from ApplicationConfig, the license key as given and the
      // cache provider; any caching and the transport are handled inside DomainStatisticsUtil.
      string jsonResponse = DomainStatisticsUtil.GetStatistics(mApplicationConfig.Value.PortalStatisticInfoUrl, licenseKey, mCacheProvider);
      // A body that is the JSON literal null deserializes to null and becomes an
      // InvalidOperationException. Malformed JSON, or a value of the wrong JSON type, makes
      // JsonSerializer throw a JsonException instead, which is not caught here.
      return JsonSerializer.Deserialize<PortalStatistics>(jsonResponse, SystemTextJsonOptions.CamelCase) ?? throw new InvalidOperationException(Localization.MissingPortalStatistics);
    }
  }

  /// <summary>
  /// One count bucket of the statistics. StartDate and EndDate stay raw 64-bit numbers exactly as
  /// they arrive in the JSON, with no conversion applied.
  /// </summary>
  public class RangeCount
  {
    private int mCount;
    private int mGoCount;
    private long mStartDate;
    private long mEndDate;

    /// <summary> Empty constructor for deserialization. </summary>
    public RangeCount()
    {
    }

    public int Count
    {
      get { return mCount; }
      set { mCount = value; }
    }
    public int GoCount
    {
      get { return mGoCount; }
      set { mGoCount = value; }
    }
    public long StartDate
    {
      get { return mStartDate; }
      set { mStartDate = value; }
    }
    public long EndDate
    {
      get { return mEndDate; }
      set { mEndDate = value; }
    }
  }

  public class RawData
  {
    private int mCount;
    private int mGoCount;
    /// <summary>
    /// The strings start empty, so a JSON object that omits domain, reseller or the type fields
    /// leaves them empty rather than null. An explicit JSON null is still stored as null through
    /// the setter.
    /// </summary>
    private string mDomain = string.Empty;
    private string mReseller = string.Empty;
    private string mSourceTypes = string.Empty;
    private string mDestinationTypes = string.Empty;

    /// <summary> Empty constructor for deserialization. </summary>
    public RawData()
    {
    }

    public int Count
    {
      get { return mCount; }
      set { mCount = value; }
    }
    public string Domain
    {
      get { return mDomain; }
      set { mDomain = value; }
    }
    public string Reseller
    {
      get { return mReseller; }
      set { mReseller = value; }
    }

    public string SourceTypes
    {
      get { return mSourceTypes ;}
      set { mSourceTypes = value; }
    }

    public string DestinationTypes
    {
      get { return mDestinationTypes; }
      set { mDestinationTypes = value; }
    }
    public int GoCount
    {
      get { return mGoCount; }
      set { mGoCount = value; }
    }
  }

  public class Stats
  {
    /// <summary>
    /// Every list starts empty, so when the JSON omits rangeCounts, addresses or another array,
    /// callers can enumerate it without a null check. A JSON null passed through the setter
    /// replaces the list with null.
    /// </summary>
    private List<RangeCount> mRangeCounts = new List<RangeCount>();
    private List<Platform> mSourcePlatforms = new List<Platform>();
    private List<Platform> mDestinationPlatforms = new List<Platform>();
    private List<RawData> mRawData = new List<RawData>();
    private long mFirstMigration;
    private long mLastMigration;
    private long mUpdated;
    private List<Address> mAddresses = new List<Address>();
    private int mTotalCount;
    private int mTotalMigrationCount;
    private int mDays;

    /// <summary> Empty constructor for deserialization. </summary>
    public Stats()
    {
    }

    public List<RangeCount> RangeCounts
    {
      get { return mRangeCounts; }
      set { mRangeCounts = value; }
    }

    public List<Platform> SourcePlatforms
    {
      get { return mSourcePlatforms; }
      set { mSourcePlatforms = value; }
    }

    public List<Platform> DestinationPlatforms
    {
      get { return mDestinationPlatforms; }
      set { mDestinationPlatforms = value; }
    }

    public List<RawData> RawData
    {
      get { return mRawData; }
      set { mRawData = value; }
    }

    public long FirstMigration
    {
      get { return mFirstMigration; }
      set { mFirstMigration = value; }
    }

    public long LastMigration
    {
      get { return mLastMigration; }
      set { mLastMigration = value; }
    }

    public long Updated
    {
      get { return mUpdated; }
      set { mUpdated = value; }
    }

    public List<Address> Addresses
    {
      get { return mAddresses; }
      set { mAddresses = value; }
    }

    public int TotalCount
    {
      get { return mTotalCount; }
      set { mTotalCount = value; }
    }

    public int TotalMigrationCount
    {
      get { return mTotalMigrationCount; }
      set { mTotalMigrationCount = value; }
    }

    public int Days
    {
      get { return mDays; }
      set { mDays = value; }
    }
  }
}
