/*
 * Adds the gathered domain items to the base validation result; Items stays null until it is set.
 */
namespace mireza.Common.MigrationReadiness
{
    public class ItemsObtainValidateResult : BaseValidateResult
    {
        private DomainItemsResult _Items;

        public ItemsObtainValidateResult() { }

        public DomainItemsResult Items
        {
            get { return _Items; }
            set { _Items = value; }
        }
    }
}
