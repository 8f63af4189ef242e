namespace mireza.Migration.Core.OneDriveSharePoint
{
    /// <summary>
    /// Group identity kept for permission mapping: login name, numeric id and principal type.
    /// </summary>
    public class GroupCsom
    {
        public string LoginName { get; set; }

        public int Id { get; set; }

        public SharePointPrincipalType PrincipalType { get; set; }
    }
}
