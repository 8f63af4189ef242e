/*
 * A base for environment scan objects that need configuration, a user id and database access. The
 * constructor stores the configuration and accessor. Only when a user id is given does it set
 * UserId, and it builds accessors for that user if none were passed in. ScanType is excluded from
 * MessagePack and JSON output; ScanTypeString carries the value as text instead.
 */
using mireza.Common;
using mireza.Migration.Core.Enums;

using MessagePack;

using Newtonsoft.Json;

namespace mireza.Migration.Core.EnvironmentScan
{
    public class EnvironmentScanInternalBase : InternalBase
    {
        public EnvironmentScanInternalBase()
        {
           
        }

        public EnvironmentScanInternalBase(Configuration configuration, string userId, IDbAccess dbAccess = null) : base(configuration, userId, dbAccess)
        {
            _configuration = configuration;
            _dbAccess = dbAccess;
            // With a null user id, nothing user-specific is set and no accessors are created, so
            // _dbAccess stays null when none was supplied.
            if(userId != null)
            {
                UserId = userId;
                if (dbAccess == null)
                {
                    CreateDbAccessors(userId);
                }
            }
        }

        [IgnoreMember]
        [JsonIgnore]
        public ScanType ScanType { get; set; }

        public bool UserLevelError { get; set; }

        public string ScanTypeString
        {
            get
            {
                return ScanType.ToString();
            }
            set
            {
                // Parsing ignores case, so text that differs only in letter case still parses. A
                // name that is not in ScanType, or a null value, makes Enum.Parse throw.
                ScanType = (ScanType)System.Enum.Parse(typeof(ScanType), value, true);
            }
        }
    }
}
