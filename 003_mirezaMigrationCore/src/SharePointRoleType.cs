/*
 * SharePoint role levels run from 0 to 7, with System set apart at 255.
 */
namespace mireza.Migration.Core
{
    public enum SharePointRoleType
    {
        None = 0,
        Guest = 1,
        Reader = 2,
        Contributor = 3,
        WebDesigner = 4,
        Administrator = 5,
        Editor = 6,
        Reviewer = 7,
        System = 255
    }
}
