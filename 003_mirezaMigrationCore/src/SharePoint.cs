/*
 * SharePoint is an empty subclass of the reporting-layout category marker.
 * SharePointDocumentLibrary is a mutable holder for a library's id, name and two flags; each
 * property reads and writes its own backing field with no validation.
 */
namespace mireza.Migration.Core
{
    public class SharePoint : ReportingLayoutCategoryAttribute
    {
    }

    public class SharePointDocumentLibrary
    {
        private string id;
        private string name;
        private bool isDefault;
        private bool isOffice365Group;

        public string Id
        {
            get => id;
            set => id = value;
        }

        public string Name
        {
            get => name;
            set => name = value;
        }

        public bool IsDefault
        {
            get => isDefault;
            set => isDefault = value;
        }

        public bool IsOffice365Group
        {
            get => isOffice365Group;
            set => isOffice365Group = value;
        }
    }
}
