/*
 * SharePoint base permission rights as a 64-bit flags enum. Each right occupies its own bit, so a
 * role's rights combine with OR and are tested with bitwise AND or HasFlag.
 */
using System;

namespace mireza.Migration.ExchangeWS
{
    [Flags]
    public enum SharePointOnPremiseBasePermissions : ulong
    {
        EmptyMask = 0UL,
        ViewListItems = 1UL,
        AddListItems = 2UL,
        EditListItems = 4UL,
        DeleteListItems = 8UL,
        ApproveItems = 16UL,
        OpenItems = 32UL,
        ViewVersions = 64UL,
        DeleteVersions = 128UL,
        CancelCheckout = 256UL,
        ManagePersonalViews = 512UL,
        /// <summary>
        /// Bit 10 (1024) is not used; ManageLists is bit 11 (2048).
        /// </summary>
        ManageLists = 2048UL,
        ViewFormPages = 4096UL,
        Open = 65536UL,
        ViewPages = 131072UL,
        AddAndCustomizePages = 262144UL,
        ApplyThemeAndBorder = 524288UL,
        ApplyStyleSheets = 1048576UL,
        ViewUsageData = 2097152UL,
        CreateSSCSite = 4194304UL,
        ManageSubwebs = 8388608UL,
        CreateGroups = 16777216UL,
        ManagePermissions = 33554432UL,
        BrowseDirectories = 67108864UL,
        BrowseUserInfo = 134217728UL,
        AddDelPrivateWebParts = 268435456UL,
        UpdatePersonalWebParts = 536870912UL,
        ManageWeb = 1073741824UL,
        /// <summary>
        /// Values jump from bit 30 (1073741824) to bit 36 (68719476736).
        /// </summary>
        UseClientIntegration = 68719476736UL,
        UseRemoteAPIs = 137438953472UL,
        ManageAlerts = 274877906944UL,
        CreateAlerts = 549755813888UL,
        EditMyUserInfo = 1099511627776UL,
        EnumeratePermissions = 4611686018427387904UL,
        /// <summary>
        /// 2^63 − 1 sets bits 0 to 62, so this mask contains every other member, while bit 63 stays
        /// clear.
        /// </summary>
        FullMask = 9223372036854775807UL
    }
}
