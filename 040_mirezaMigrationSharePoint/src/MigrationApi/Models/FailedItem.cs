/*
 * Holds an identifier string and a message string for one failed item, as a plain mutable pair
 * that stores and returns what it is given without checks.
 */
using System.Web;

namespace mireza.Migration.SharePoint.MigrationApi.Models
{
    public class FailedItem
    {
        private string id;
        private string message;

        /// <summary>
        /// Leaves both values null until their setters run.
        /// </summary>
        public FailedItem()
        {

        }

        public string Id
        {
            get
            {
                return this.id;
            }

            set
            {
                this.id = value;
            }
        }
        public string Message
        {
            get
            {
                return this.message;
            }

            set
            {
                this.message = value;
            }
        }
    }
}
