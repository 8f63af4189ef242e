/*
 * A minimal base class that holds only the identifier of the item a permission applies to, and
 * ItemId is null until set.
 */
namespace mireza.Migration.Core.EnvironmentScan
{
    public class PermissionBase
    {
        private string itemId;

        public PermissionBase()
        {
        }

        public string ItemId
        {
            get { return itemId; }
            set { itemId = value; }
        }
    }
}
