using System.Collections.Generic;

namespace mireza.Migration.SharePoint.Common.Models
{
    /// <summary>
    /// One entity of a people-picker answer, as SharePoint returns it in JSON: Key is the claims
    /// login, an empty EntityType marks an unresolved entry.
    /// </summary>
    public class PeoplePicker
    {
        public string Key { get; set; }
        public string DisplayText { get; set; }
        public bool IsResolved { get; set; }
        public string Description { get; set; }
        public string EntityType { get; set; }
        public PeoplePickerEntityData EntityData { get; set; } = new PeoplePickerEntityData();
        public List<PeoplePicker> MultipleMatches { get; set; } = new List<PeoplePicker>();
        public string ProviderName { get; set; }
        public string ProviderDisplayName { get; set; }
    }

    /// <summary>
    /// The entity data of a people-picker entry (the directory's attributes of the principal).
    /// </summary>
    public class PeoplePickerEntityData
    {
        public string Email { get; set; }
        public string Title { get; set; }
        public string Department { get; set; }
        public string MobilePhone { get; set; }
        public string AccountName { get; set; }
        public string PrincipalType { get; set; }
        public string SPUserID { get; set; }
    }
}
