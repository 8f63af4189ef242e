/*
 * Adds to BaseDataTableParameters one optional UserType, AddingNewItem, kept in a private field
 * and left null until a caller sets it.
 */
using mireza.Migration.Core;
using System.Web;

namespace PoweredBy.Web.Models.Common
{
    public class UsersDataTableParameters : BaseDataTableParameters
    {
        public UsersDataTableParameters() : base()
        {
        }

        UserType? addingNewItem;

        public UserType? AddingNewItem
        {
            get
            {
                return addingNewItem;
            }

            set
            {
                addingNewItem = value;
            }
        }
    }
}
