/*
 * Header view model that tracks the current navigation item and returns the CSS class marking it.
 */
namespace PoweredBy.Web.Models.ViewModels
{
    using PoweredBy.Common.User;
    using System.Web.Mvc;

    public class HeaderNavigationModel
    {
        public HeaderNavigationModel()
        {
        }

        public NavigationItem CurrentNavigation { get; set; }

        /// <summary>
        /// Returns DisplayClasses.CURRENT only when the item is not unequal to CurrentNavigation
        /// under the type's != operator; every other item gets an empty string.
        /// </summary>
        public string GetCssClass(NavigationItem navigationItem)
        {
            if (navigationItem != CurrentNavigation)
            {
                return string.Empty;
            }

            return DisplayClasses.CURRENT;
        }
    }
}
