using System.Globalization;
using System.Resources;

namespace mireza.Migration.SharePoint.Properties
{
    /// <summary>
    /// Generated-style accessor of the SharePoint text resource
    /// "mireza.Migration.SharePoint.Properties.Resources" (imported as Localization). A text the
    /// resource lacks, or a resource missing from the assembly, gives its name, so messages still
    /// say what happened.
    /// </summary>
    public static class Resources
    {
        private static ResourceManager resourceMan;

        public static ResourceManager ResourceManager =>
            resourceMan ??= new ResourceManager("mireza.Migration.SharePoint.Properties.Resources", typeof(Resources).Assembly);

        public static CultureInfo Culture { get; set; }

        internal static string GetString(string name)
        {
            try
            {
                return ResourceManager.GetString(name, Culture) ?? name;
            }
            catch (MissingManifestResourceException)
            {
                return name;
            }
        }

        public static string CannotParseTooManyRequestsRetryAfter => GetString(nameof(CannotParseTooManyRequestsRetryAfter));

        public static string DisableServerSideDebugError => GetString(nameof(DisableServerSideDebugError));

        public static string FmcListItemExporter_Process_FmcListItemExporter_could_not_find_the_correct_authentication_method => GetString(nameof(FmcListItemExporter_Process_FmcListItemExporter_could_not_find_the_correct_authentication_method));

        public static string JsonErrorFormat => GetString(nameof(JsonErrorFormat));

        public static string NoErrorMessageFound => GetString(nameof(NoErrorMessageFound));

        public static string OneDriveThrottled => GetString(nameof(OneDriveThrottled));

        public static string RetryAfterRequested => GetString(nameof(RetryAfterRequested));

        public static string RetryThrottled => GetString(nameof(RetryThrottled));

        public static string RetryTransient => GetString(nameof(RetryTransient));

        public static string SharePointOnlineProvideLatency => GetString(nameof(SharePointOnlineProvideLatency));

        public static string SharePointSiteNameResolution => GetString(nameof(SharePointSiteNameResolution));

        public static string SharepointOnlineJsonError => GetString(nameof(SharepointOnlineJsonError));

        public static string SitesSelectedRoleAssignmentErrorException => GetString(nameof(SitesSelectedRoleAssignmentErrorException));

        public static string ThrottleRequestReason => GetString(nameof(ThrottleRequestReason));

        public static string UnsureHowToHandleExcept => GetString(nameof(UnsureHowToHandleExcept));

        public static string WebRequestHelper_OnePath_Headers_for_file__0_after__1__retries => GetString(nameof(WebRequestHelper_OnePath_Headers_for_file__0_after__1__retries));
    }
}
