/*
 * Data for the cloud config administration index: the project settings entries and two lists of
 * action type models.
 */
using System.Collections.Generic;
using PoweredBy.DataAccess.Models;

namespace PoweredBy.Web.Models.Admin
{
    using mireza.Migration.Core;

    public class CloudConfigAdministrationIndexModel
    {
        public List<CloudConfigSettingsEntry> Projects { get; set; }
        public IList<ActionTypeModel> ActionTypes { get; set; }
        /// <summary>
        /// Item types reuse the ActionTypeModel shape.
        /// </summary>
        public IList<ActionTypeModel> CloudConfigItemTypes { get; set; }
    }
}
