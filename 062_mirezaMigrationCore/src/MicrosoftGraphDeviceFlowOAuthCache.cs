/*
 * Holds device-code flow values and persists them through InternalBase. DeviceCode and UserCode
 * map to the JSON names device_code and user_code, while Message is serialized under its property
 * name. Save always passes true to the base Save. Clear forwards to _dbAccess and does nothing
 * when _dbAccess is null.
 */
namespace mireza.Migration.Core
{
    using mireza.Common;

    using Newtonsoft.Json;

    public class MicrosoftGraphDeviceFlowOAuthCache : InternalBase
    {
        #region Public Constructors

        public MicrosoftGraphDeviceFlowOAuthCache(Configuration configuration)
            : base(configuration, "MicrosoftGraphDeviceFlowOAuthCache")
        {
        }

        /// <summary>
        /// This constructor passes no configuration to the base, so whether _dbAccess is set
        /// depends on InternalBase.
        /// </summary>
        public MicrosoftGraphDeviceFlowOAuthCache()
        {
        }

        #endregion Public Constructors

        #region Public Properties

        [LongText(true)]
        [JsonProperty(PropertyName = "device_code")]
        public string DeviceCode { get; set; }

        public string Message { get; set; }

        [JsonProperty(PropertyName = "user_code")]
        public string UserCode { get; set; }

        #endregion Public Properties

        #region Public Methods

        public override bool Save()
        {
            return base.Save(true);
        }

        public void Clear()
        {
            if (_dbAccess is not null)
            {
                _dbAccess.Clear();
            }
        }
        #endregion Public Methods
    }
}
