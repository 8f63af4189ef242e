namespace mireza.Migration.SharePoint.Common
{
    /// <summary>The rights the admin account is given on a Microsoft 365 group (and later taken back).</summary>
    public static class O365Constants
    {
        public const string MEMBER = "Member";
        public const string OWNER = "Owner";
    }
}
