/*
 * Describes one SharePoint list field by id, internal name, display name, description, type and
 * view-form visibility, all as plain strings. It is not an InternalBase, so it has no Save of its
 * own. It travels in InternalSharePointListMetadata.CustomFields.
 */
namespace mireza.Migration.Core.InternalObjects
{
    public class InternalSharePointListField
    {
        private string m_id;
        private string m_name;
        private string m_displayName;
        private string m_description;
        private string m_type;
        /// <summary>
        /// Kept as a string rather than a bool, so whatever text the source gives is carried
        /// unchanged; like every field here it starts null.
        /// </summary>
        private string m_showInViewForms;

        public InternalSharePointListField()
        {

        }

        public string Id
        {
            get => m_id;
            set => m_id = value;
        }

        public string Name
        {
            get => m_name;
            set => m_name = value;
        }

        public string DisplayName
        {
            get => m_displayName;
            set => m_displayName = value;
        }

        public string Description
        {
            get => m_description;
            set => m_description = value;
        }

        public string Type
        {
            get => m_type;
            set => m_type = value;
        }

        public string ShowInViewForms
        {
            get => m_showInViewForms;
            set => m_showInViewForms = value;
        }
    }
}
