/*
 * Converts between SharePoint role levels, role text and principal types, and holds the types that
 * record who has which role. RoleToText and ParseRole map RoleLevel values to the words read, edit
 * and fullcontrol and back. ToPrincipalType and ToPermissionMask match lower-cased text by its
 * FnvHasher hash, then by exact string. ParseFirstRole and ResolveRoleName reduce text or a role
 * number to one of those words or an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Utilities;
using PrincipalType = Microsoft.SharePoint.Client.Utilities.PrincipalType;

internal sealed class RoleHelper
{
    /// <summary>
    /// Pairs a point in time with a login name through two plain properties; nothing sets them
    /// here, so DateTime starts at DateTime.MinValue and LoginName at null.
    /// </summary>
    public sealed class LoginStamp
    {
        private DateTime _created;
        private string _createdBy;

        public DateTime DateTime
        {
            get { return _created; }
            set { _created = value; }
        }

        public string LoginName
        {
            get { return _createdBy; }
            set { _createdBy = value; }
        }
    }

    /// <summary>
    /// One principal's role: the role level, the SharePoint FieldUserValue and the login name;
    /// UserRoleComparer needs both the user value and the login name set.
    /// </summary>
    public sealed class UserRoleEntry
    {
        private RoleLevel _roleType;
        private FieldUserValue _principal;
        private string _loginName;

        public RoleLevel GetRole()
        {
            return _roleType;
        }

        public void SetRole(RoleLevel value)
        {
            _roleType = value;
        }

        public FieldUserValue GetUserValue()
        {
            return _principal;
        }

        public void SetUserValue(FieldUserValue value)
        {
            _principal = value;
        }

        public string GetLoginName()
        {
            return _loginName;
        }

        public void SetLoginName(string value)
        {
            _loginName = value;
        }

        public sealed class UserRoleComparer : IEqualityComparer<UserRoleEntry>
        {
            /// <inheritdoc></inheritdoc>
            public bool Equals(UserRoleEntry a, UserRoleEntry b)
            {
                // Entries match when lookup ids, login names after ToLower and roles are all
                // equal; a null user value or login name on either side throws
                // NullReferenceException instead of returning false.
                return a.GetUserValue().LookupId == b.GetUserValue().LookupId && a.GetLoginName().ToLower() == b.GetLoginName().ToLower() && a.GetRole() == b.GetRole();
            }

            /// <inheritdoc></inheritdoc>
            public int GetHashCode(UserRoleEntry value)
            {
                // Each part hashes a value that Equals also compares, with login and role
                // lower-cased first, so entries equal under Equals, such as logins "USER1" and
                // "user1", get the same code.
                var principalIdHashCode = value.GetUserValue().LookupId.GetHashCode();

                var userPrincipalNameHashCode = value.GetLoginName().ToLower().GetHashCode();

                var suggestedRoleTypeHashCode = value.GetRole().ToString().ToLower().GetHashCode();
                //Calculate the hash code for the item.
                return principalIdHashCode ^ userPrincipalNameHashCode ^ suggestedRoleTypeHashCode;
            }
        }
    }


    /// <summary>
    /// Starts with InheritanceMode.False and three empty lists; owner stays null, count 0 and
    /// IsShared false until set. The list getters return the stored lists themselves, so callers
    /// change them in place.
    /// </summary>
    public sealed class SharingInfo
    {
        private int _suggestedSettingMinimally;
        private LoginStamp _extendedInformation;

        private List<UserRoleEntry> _allPermissions;
        private List<UserRoleEntry> _permissions;
        private List<UserRoleEntry> _suggestedRoles;
        private bool _isSupported;
        private InheritanceMode _uniquePermission;

        public SharingInfo()
        {
            SetInheritance(InheritanceMode.False);
            SetUsers(new List<UserRoleEntry>());
            SetGrantedUsers(new List<UserRoleEntry>());
            SetRevokedUsers(new List<UserRoleEntry>());
        }

        public int GetCount()
        {
            return _suggestedSettingMinimally;
        }

        public void SetCount(int value)
        {
            _suggestedSettingMinimally = value;
        }

        public LoginStamp GetOwner()
        {
            return _extendedInformation;
        }

        public void SetOwner(LoginStamp value)
        {
            _extendedInformation = value;
        }

        public List<UserRoleEntry> GetUsers()
        {
            return _allPermissions;
        }

        public void SetUsers(List<UserRoleEntry> value)
        {
            _allPermissions = value;
        }

        public List<UserRoleEntry> GetGrantedUsers()
        {
            return _permissions;
        }

        public void SetGrantedUsers(List<UserRoleEntry> value)
        {
            _permissions = value;
        }

        public List<UserRoleEntry> GetRevokedUsers()
        {
            return _suggestedRoles;
        }

        public void SetRevokedUsers(List<UserRoleEntry> value)
        {
            _suggestedRoles = value;
        }

        public bool GetIsShared()
        {
            return _isSupported;
        }

        public void SetIsShared(bool value)
        {
            _isSupported = value;
        }

        public InheritanceMode GetInheritance()
        {
            return _uniquePermission;
        }

        public void SetInheritance(InheritanceMode value)
        {
            _uniquePermission = value;
        }

        /// <inheritdoc></inheritdoc>
        public override string ToString()
        {
            // Writes "Principal=[" and then each entry from GetUsers as lookup id, login and role
            // pieces, all joined by semicolons; an empty user list gives just "Principal=[".
            return $@"Principal=[{string.Join(";", GetUsers().Select(item => $@"{{LookupId={item.GetUserValue().LookupId}}};{{LoginName={item.GetLoginName()}}};{{RoleType={item.GetRole()}"))}".TrimEnd();
        }

        public enum InheritanceMode
        {
            False = 0,
            CopyParent = 1,
            UniquePermissions = 2
        }
    }

    /// <summary>
    /// NotFound is 0; ParseRole returns it for unknown text and RoleToText maps it to null.
    /// </summary>
    public enum RoleLevel
    {
        Contribute = 1073741827,
        Read = 1073741826,
        NotFound = 0,
        FullControl = 1073741829,
        LimitedAccess = 1073741825,
        Design = 1073741828,
        Edit = 1073741830,
        Viewer = 1073741924
    }

    /// <summary>
    /// LimitedAccess, Read, Design and Viewer become "read", Contribute and Edit become "edit", and
    /// FullControl becomes "edit" when userAdministratorRoles is true, else "fullcontrol"; NotFound
    /// or any number outside the enum gives null.
    /// </summary>
    public static string RoleToText(RoleLevel role, bool userAdministratorRoles)
    {
        switch (role)
        {
            case RoleLevel.LimitedAccess:
            case RoleLevel.Read:
            case RoleLevel.Design:
            case RoleLevel.Viewer:
                return @"read";
            case RoleLevel.Contribute:
            case RoleLevel.Edit:
                return @"edit";
            case RoleLevel.FullControl:
                if (userAdministratorRoles)
                {
                    return @"edit";
                }

                return @"fullcontrol";
        }

        return null;
    }

    /// <summary>
    /// Compares exactly, with no trimming or case folding, so "Read" gives NotFound. "edit" maps to
    /// Contribute, which RoleToText turns back into "edit", so the word round-trips.
    /// </summary>
    public static RoleLevel ParseRole(string value)
    {
        if (value == @"read" || value == @"readonly")
        {
            return RoleLevel.Read;
        }

        if (value == @"edit")
        {
            return RoleLevel.Contribute;
        }

        if (value == @"fullcontrol")
        {
            return RoleLevel.FullControl;
        }

        return RoleLevel.NotFound;
    }

    public static PrincipalType ToPrincipalType(string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            value = value.ToLower();
        }

        // The hash only narrows the choice; each case still checks the exact lower-cased string,
        // and text matching no case ends in ArgumentOutOfRangeException with the text as message.
        // "domain group" and "security group" both give SecurityGroup.
        switch (mireza.Migration.Notes.FnvHasher.ComputeHash(value))
        {
            case 1618501362:
                if (value == @"user")
                {
                    return Microsoft.SharePoint.Client.Utilities.PrincipalType.User;
                }

                break;

            case 3849010109:
                if (value == @"sharepoint group")
                {
                    return Microsoft.SharePoint.Client.Utilities.PrincipalType.SharePointGroup;
                }

                break;


            case 4074573464:
                if (value == @"security group")
                {
                    return Microsoft.SharePoint.Client.Utilities.PrincipalType.SecurityGroup;
                }

                break;

            case 2290023357:
                if (value == @"distribution list")
                {
                    return Microsoft.SharePoint.Client.Utilities.PrincipalType.DistributionList;
                }

                break;

            case 2913447899:
                if (value == @"none")
                {
                    return Microsoft.SharePoint.Client.Utilities.PrincipalType.None;
                }

                break;

            case 2524319770:
                if (value == @"domain group")
                {
                    return Microsoft.SharePoint.Client.Utilities.PrincipalType.SecurityGroup;
                }

                break;


            case 321211332:
                if (value == @"all")
                {
                    return Microsoft.SharePoint.Client.Utilities.PrincipalType.All;
                }

                break;

        }

        throw new ArgumentOutOfRangeException(@"value", value);
    }

    /// <summary>
    /// Returns the RoleLevel number as an int, as the table pairs them. For example, "design" gives
    /// 1073741828. Unknown or null text throws.
    /// </summary>
    public static int ToPermissionMask(string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            value = value.ToLower();
        }

        // The text is lower-cased first, so "Full Control" reaches the "full control" case;
        // spellings not listed, such as "fullcontrol", throw.
        switch (mireza.Migration.Notes.FnvHasher.ComputeHash(value))
        {
            case 3232214746:
                if (value == @"not found") return (int)RoleLevel.NotFound;
                break;

            case 3470762949:
                if (value == @"read") return (int)RoleLevel.Read;
                break;

            case 1541920145:
                if (value == @"edit")
                    return (int)RoleLevel.Edit;
                break;

            case 1380153705:
                if (value == @"full control") return (int)RoleLevel.FullControl;
                break;

            case 2515393677:
                if (value == @"limited access") return (int)RoleLevel.LimitedAccess;
                break;
            case 489557914:
                if (value == @"contribute") return (int)RoleLevel.Contribute;
                break;

            case 4214343119:
                if (value == @"design") return (int)RoleLevel.Design;
                break;

            case 3995861786:
                if (value == @"view only") return (int)RoleLevel.Viewer;
                break;
           

        }

        throw new ArgumentOutOfRangeException(@"value", value);
    }

    /// <summary>
    /// Only the first comma-separated piece is used, since the loop returns on its first pass; it
    /// is trimmed, lower-cased and resolved with role number 0. So "Member, Edit" gives "read",
    /// while "edit" alone gives an empty string because 0 has no text in RoleToText.
    /// </summary>
    public static string ParseFirstRole(string value, bool userAdministratorRoles)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        var roleAssignments = value.Split(',');

        foreach (var roleAssignment in roleAssignments)
        {
            return ResolveRoleName(roleAssignment.Trim().ToLower(), 0, userAdministratorRoles);
        }

        return string.Empty;
    }

    /// <summary>
    /// Known text wins over the number, compared exactly, so callers must lower-case first.
    /// Otherwise valueType is cast to RoleLevel, so 1073741829 with userAdministratorRoles true
    /// gives "edit".
    /// </summary>
    public static string ResolveRoleName(string value, int valueType, bool userAdministratorRoles)
    {
        if (value == @"read" ||
            value == @"member")
        {
            return @"read";
        }

        if (value == @"administrator")
        {
            return @"edit";
        }

        if (value == @"full control")
        {
            return @"fullcontrol";
        }

        // RoleToText returns null for numbers it does not map, and Equals on that null throws; the
        // catch turns this into the empty-string result below.
        try
        {
            var result = RoleToText((RoleLevel)valueType, userAdministratorRoles);

            if (result.Equals(@"fullcontrol") ||
                result.Equals(@"edit") ||
                result.Equals(@"read"))
            {
                return result;
            }
        }
        catch
        {
            // Ignore all these exceptions
        }

        return string.Empty;
    }
}
