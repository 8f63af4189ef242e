/*
 * Holds a finalized flag and a team email. Parse and ToString convert it to and from JSON with
 * Newtonsoft.Json, and both log failures instead of throwing.
 */
using Newtonsoft.Json;
using NLog;

namespace mireza.Migration.SharePoint.O365Group.TeamsMetadata
{
    public class DirectMigrationTeamAdditionalData
    {
        public DirectMigrationTeamAdditionalData()
        {
        }
        private static readonly Logger Logger = NLog.LogManager.GetLogger(nameof(DirectMigrationTeamAdditionalData));
        public bool IsFinalized
        {
            get { return this.isFinalized; }
            set { this.isFinalized = value; }
        }
        private bool isFinalized = false;
        public string TeamEmail
        {
            get { return this.teamEmail; }
            set { this.teamEmail = value; }
        }
        private string teamEmail;
        /// <summary>
        /// Returns null for a null or empty string and for JSON that fails to deserialize.
        /// Properties missing from the JSON keep their defaults, so IsFinalized stays false.
        /// </summary>
        public static DirectMigrationTeamAdditionalData Parse(string str)
        {
            DirectMigrationTeamAdditionalData preparationMessage = null;
            try
            {
                if (!string.IsNullOrEmpty(str))
                {
                    preparationMessage = JsonConvert.DeserializeObject<DirectMigrationTeamAdditionalData>(str);
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex, "Failed to parse string to DirectMigrationTeamPreparationMessage {0}", str);
            }

            return preparationMessage;
        }
        /// <summary>
        /// Produces the JSON that Parse reads back, or an empty string if serialization throws.
        /// </summary>
        public override string ToString()
        {
            string json = string.Empty;
            try
            {
                json = JsonConvert.SerializeObject(this);
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex, "Failed to ToString for DirectMigrationTeamPreparationMessage");
            }

            return json;
        }
    }
}
