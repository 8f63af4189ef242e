/*
 * Permission bits combined through the Flags attribute on a ulong base, so a mask is built with
 * bitwise OR and tested with AND or HasFlag. The members are listed alphabetically, not in bit
 * order.
 */
using System;

namespace mireza.Migration.SharePoint
{
    // These flags are extracted from http://msdn.microsoft.com/en-us/library/microsoft.sharepoint.client.basepermissions.aspx
    // These represent the Permissions available in SharePoint Server 2013
    [Flags]
    public enum SharePointOnPremiseBasePermissions : ulong
    {
        AddAndCustomizePages = 0x40000,
        AddDelPrivateWebParts = 0x10000000,
        /// <summary>
        /// Example: AddListItems | EditListItems gives 2 | 4 = 6.
        /// </summary>
        AddListItems = 2,
        ApplyStyleSheets = 0x100000,
        ApplyThemeAndBorder = 0x80000,
        ApproveItems = 0x10,
        BrowseDirectories = 0x4000000,
        BrowseUserInfo = 0x8000000,
        CancelCheckout = 0x100,
        CreateAlerts = 0x8000000000,
        CreateGroups = 0x1000000,
        CreateSSCSite = 0x400000,
        DeleteListItems = 8,
        DeleteVersions = 0x80,
        EditListItems = 4,
        EditMyUserInfo = 0x10000000000,
        /// <summary>
        /// Zero sets no bits, so HasFlag(EmptyMask) is true for any value.
        /// </summary>
        EmptyMask = 0,
        EnumeratePermissions = 0x4000000000000000,
        /// <summary>
        /// Sets bits 0 to 62; every other nonzero member lies within this range, so
        /// FullMask.HasFlag is true for each of them.
        /// </summary>
        FullMask = 0x7fffffffffffffff,
        ManageAlerts = 0x4000000000,
        ManageLists = 0x800,
        ManagePermissions = 0x2000000,
        ManagePersonalViews = 0x200,
        ManageSubwebs = 0x800000,
        ManageWeb = 0x40000000,
        Open = 0x10000,
        OpenItems = 0x20,
        UpdatePersonalWebParts = 0x20000000,
        UseClientIntegration = 0x1000000000,
        UseRemoteAPIs = 0x2000000000,
        ViewFormPages = 0x1000,
        ViewListItems = 1,
        ViewPages = 0x20000,
        ViewUsageData = 0x200000,
        ViewVersions = 0x40
    }
}
