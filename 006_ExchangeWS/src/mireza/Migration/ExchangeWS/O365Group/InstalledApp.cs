using Newtonsoft.Json;

namespace mireza.Migration.ExchangeWS.O365Group
{
    public class InstalledApp
    {
        private string _teamsAppOdataBind;

        [JsonProperty("teamsApp@odata.bind")]
        public string TeamsAppOdataBind
        {
            get => _teamsAppOdataBind;
            set => _teamsAppOdataBind = value;
        }
    }
}
