/*
 * Exports GroupWise distribution lists as InternalSystemGroup objects, choosing by the configured
 * platform between the COM admin object model (platforms ordered before GroupWise2014) and the
 * GroupWise 2014 service calls. The constructor and GetGroups both call Initialize, which builds a
 * fresh GroupWiseService and, for the older platforms, connects it. Each list becomes a group
 * whose ImportId is a normalized lowercase name and whose member ids are turned into addresses,
 * resolved through GroupWiseUserResolver when they are not already valid email addresses. COM
 * collections and lists are released with FinalReleaseComObject as soon as they have been read.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Groups;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using AIPCore = Interop.AdminTypeLibrary;
using NLog;

namespace mireza.Migration.GroupWise
{
    /// <summary>
    /// Reads all settings through the inherited _configuration member; the platform value decides
    /// every branch below.
    /// </summary>
    public class GroupWiseGroupsExporterHelper : BaseGroupExporterHelper
    {
        /// <summary>
        /// Replaced on every Initialize call, so GetGroups always works against a newly created and
        /// newly connected service.
        /// </summary>
        private GroupWiseService _service = null;
        private Logger _logger = LogManager.GetLogger("GroupWiseGroupsExporterHelper");
        public GroupWiseGroupsExporterHelper(Configuration configuration)
            : base(configuration)
        {
            Initialize();
        }

        void Initialize()
        {
            try
            {
                _service = new GroupWiseService();
                // For GroupWise2014 and later no connection is opened here; those calls take
                // _configuration on each request instead.
                if (_configuration.MigrationPlatform < MigrationPlatformExport.GroupWise2014)
                {
                    // A non-empty admin domain path wins; only without it is the domain and tree
                    // name pair used.
                    if (!string.IsNullOrEmpty(_configuration.GroupwiseAdminDomainPath))
                    {
                        _service.Connect(_configuration.GroupwiseAdminDomainPath);
                    }
                    else
                    {
                        _service.ConnectByDN(_configuration.GroupWiseDomain, _configuration.GroupWiseTreeName);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Initialize GroupWise service error");
                // Rethrown after logging, so a failed connection makes the constructor itself
                // throw.
                throw;
            }
        }
        public override IEnumerable<InternalSystemGroup> GetGroups()
        {
            // Reconnects before each export instead of reusing the service from the constructor.
            Initialize();
            if (_configuration.MigrationPlatform < MigrationPlatformExport.GroupWise2014)
            {
                return GetGroupsAdminApi();
            }
            else
            {
                return GetGroupsAdminRest();
            }
        }

        public override InternalSystemGroup GetGroup(string groupId)
        {
            InternalSystemGroup group = null;
            try
            {
                // Returns null on the older path when no list is found; on the 2014 path
                // FromAipGroup yields null for a null ApiGroup.
                if (_configuration.MigrationPlatform < MigrationPlatformExport.GroupWise2014)
                {
                    AIPCore.DistributionList distributionList = _service.GetGroupWiseDistributionList(groupId);
                    if (distributionList != null)
                        group = this.FromDistributionList(distributionList);
                }
                else
                {
                    ApiGroup apiGroup = _service.GetGroupWise2014DistributionList(_configuration, groupId);
                    group = this.FromAipGroup(apiGroup);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Get group error");
                throw;
            }
            return group;
        }

        /// <summary>
        /// Post office members are skipped. Nested lists and internal users get
        /// name.postoffice.domain, and external users get an address built from their address
        /// format. Any id that is not a valid email must resolve through GetDelegate or the member
        /// is dropped. The passed list itself is released at the end, so callers must not touch it
        /// afterwards.
        /// </summary>
        private List<InternalSystemGroupMember> GetMembers(AIPCore.DistributionList list)
        {
            List<InternalSystemGroupMember> members = new List<InternalSystemGroupMember>();
            AIPCore.DLMembers dlMembers = null;
            try
            {
                dlMembers = list.Membership;
                foreach (AIPCore.DLMember dlMember in dlMembers)
                {
                    InternalSystemGroupMember groupMember = null;
                    if (dlMember.MemberType != AIPCore.ObjTypeConstants.OBJ_TYPE_POST_OFFICE)
                    {
                        if (dlMember.MemberType == AIPCore.ObjTypeConstants.OBJ_TYPE_DISTRIBUTION_LIST)
                        {
                            // For example, list "sales" in post office "po1" of domain "dom1"
                            // gives "sales.po1.dom1", which is then resolved below.
                            groupMember = new InternalSystemGroupMember()
                            {
                                MemberId = dlMember.Member.Name + "." + ((AIPCore.PostOffice)dlMember.Member.PostOffice).Name + "." + ((AIPCore.Domain)dlMember.Member.Domain).Name,
                                DirectMember = true,
                                MemberType = "MEMBER"
                            };
                        }
                        else
                        {
                            // A member that is no user, e.g. a GroupWise resource, is skipped.
                            if (!(dlMember.Member is AIPCore.User user))
                                continue;
                            // Only users flagged external take the address-format route; if
                            // building that address throws, the error is logged and groupMember
                            // stays null, dropping the member.
                            if (user.External == true)
                            {
                                try
                                {
                                    groupMember = GetExternalEntityGroupMember((AIPCore.User3)user);
                                }
                                catch (Exception ex)
                                {
                                    _logger.Error(ex, "Get external group member error");
                                }
                            }
                            else
                            {
                                groupMember = new InternalSystemGroupMember()
                                {
                                    MemberId = dlMember.Member.Name + "." + ((AIPCore.PostOffice)dlMember.Member.PostOffice).Name + "." + ((AIPCore.Domain)dlMember.Member.Domain).Name,
                                    DirectMember = true,
                                    MemberType = "MEMBER"
                                };
                            }
                        }
                    }
                    if (groupMember != null)
                    {
                        if (!StringUtil.IsValidEmail(groupMember.MemberId))
                        {
                            string upn = null;
                            // On success upn holds the resolved id; on failure this path adds
                            // nothing, unlike the 2014 path, which falls back to an import-domain
                            // address.
                            if (GroupWiseUserResolver.GetDelegate(_configuration, groupMember.MemberId, ref upn))
                            {
                                groupMember.MemberId = upn;
                                members.Add(groupMember);
                            }
                        }
                        else
                        {
                            members.Add(groupMember);
                        }
                    }
                }
            }
            finally
            {
                // Runs even when iteration throws, releasing both the membership collection and
                // the caller's list object.
                if (dlMembers != null)
                    Marshal.FinalReleaseComObject(dlMembers);
                if (list != null)
                    Marshal.FinalReleaseComObject(list);
            }
            return members;
        }

        /// <summary>
        /// Only members whose Type is "USER" are kept; nested groups and all other types leave
        /// groupMember null and are skipped, unlike the COM path, which keeps nested lists.
        /// </summary>
        private List<InternalSystemGroupMember> GetMembers(ApiGroup list)
        {
            List<InternalSystemGroupMember> members = new List<InternalSystemGroupMember>();
            foreach (var uMem in _service.GetGroupWise2014GroupMembers(_configuration,list))
            {
                InternalSystemGroupMember groupMember = null;
                if ("USER".Equals(uMem.Type))
                {
                    groupMember = new InternalSystemGroupMember()
                    {
                        MemberId = uMem.Name + "." + uMem.PostOfficeName + "." + uMem.DomainName,
                        DirectMember = true,
                        MemberType = "MEMBER"
                    };
                }
                if (groupMember != null)
                {
                    if (!StringUtil.IsValidEmail(groupMember.MemberId))
                    {
                        string upn = null;
                        if (GroupWiseUserResolver.GetDelegate(_configuration, groupMember.MemberId, ref upn))
                        {
                            groupMember.MemberId = upn;
                            members.Add(groupMember);
                        }
                        else
                        {
                            // Try to construct upn from gw account id and import domain
                            // in case gw db name cannot be configured.
                            groupMember.MemberId = uMem.Name + "@" + _configuration.ImportDomain;
                            members.Add(groupMember);
                        }
                    }
                    else
                    {
                        members.Add(groupMember);
                    }
                }
            }
            return members;
        }

        /// <summary>
        /// Keeps letters and digits. Each run of dots or spaces becomes one dot. A '-' or '_' is
        /// kept unless the previous kept character is the same one. All other characters are
        /// dropped, and separators before the first kept character vanish. Example "Sales Team  -
        /// EU" becomes "Sales.Team.-.EU" and then "sales.team.-.eu". A null name throws on
        /// name.Length.
        /// </summary>
        private string GetValidGroupName(string name)
        {
            StringBuilder buff = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (Char.IsLetterOrDigit(c))
                {
                    buff.Append(c);
                }
                else
                {
                    if (c == '.' || c == ' ')
                    {
                        if (buff.Length > 0 && buff[buff.Length - 1] != '.')
                        {
                            buff.Append('.');
                        }
                        continue;
                    }
                    if (c == '-' || c == '_')
                    {
                        if (buff.Length > 0 && buff[buff.Length - 1] != c)
                        {
                            buff.Append(c);
                        }
                    }
                }
            }
            return buff.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// Gets External Entity as members of the MemberList
        /// </summary>
        private static InternalSystemGroupMember GetExternalEntityGroupMember(AIPCore.User3 user)
        {
            // The local part depends on the user's address format; a format with no case here
            // leaves it empty, giving "@" plus the internet domain.
            StringBuilder entryIdBuffer = new StringBuilder();
            switch ((AIPCore.AddressFormatConstants)user.AddressFormat)
            {
                case AIPCore.AddressFormatConstants.FML_GIVEN_SURNAME:
                    entryIdBuffer.Append(user.GivenName);
                    // The dot is added only when a given name was written, so an empty given name
                    // gives just the surname; "Ann" and "Lee" give "Ann.Lee".
                    if (entryIdBuffer.Length > 0)
                    {
                        entryIdBuffer.Append(".");
                    }
                    entryIdBuffer.Append(user.Surname);
                    break;

                case AIPCore.AddressFormatConstants.FML_MF:
                case AIPCore.AddressFormatConstants.FML_NONE:
                    // Spaces in the name become dots, for example "Ann Lee" gives "Ann.Lee"; a
                    // null name leaves the local part empty.
                    if (user.Name != null)
                    {
                        entryIdBuffer.Append(user.Name.Replace(" ", "."));
                    }
                    break;

                case AIPCore.AddressFormatConstants.FML_MF_FIRST_INITIAL:
                    // Only the first letter of the given name is used, so "Ann" and "Lee" give
                    // "A.Lee", lowercased at the end.
                    if (!String.IsNullOrEmpty(user.GivenName))
                        entryIdBuffer.Append(user.GivenName.Substring(0, 1));
                    if (entryIdBuffer.Length > 0)
                    {
                        entryIdBuffer.Append(".");
                    }
                    entryIdBuffer.Append(user.Surname);
                    break;

                case AIPCore.AddressFormatConstants.FML_SURNAME_GIVEN:
                    entryIdBuffer.Append(user.Surname);
                    if (entryIdBuffer.Length > 0)
                    {
                        entryIdBuffer.Append(".");
                    }
                    entryIdBuffer.Append(user.GivenName);
                    break;

                case AIPCore.AddressFormatConstants.FML_SURNAME:
                    entryIdBuffer.Append(user.Surname);
                    break;
                case AIPCore.AddressFormatConstants.FML_USERID_PO:
                    // Account id plus post office name, for example "jdoe" in "po1" gives
                    // "jdoe.po1".
                    entryIdBuffer.Append(user.AccountID);
                    entryIdBuffer.Append(".");
                    entryIdBuffer.Append(((AIPCore.PostOffice)user.PostOffice).Name);
                    break;

                case AIPCore.AddressFormatConstants.FML_USERID:
                    entryIdBuffer.Append(user.AccountID);
                    break;
            }
            // The domain is appended whatever the format, so with the examples above the result is
            // "ann.lee@" followed by InternetDomainName, lowercased below.
            entryIdBuffer.Append("@");
            entryIdBuffer.Append(user.InternetDomainName);
            return new InternalSystemGroupMember()
            {
                MemberId = entryIdBuffer.ToString().ToLowerInvariant(),
                DirectMember = true,
                MemberType = "MEMBER"
            };
        }

        /// <summary>
        /// Builds the whole list eagerly; each distribution list is released inside GetMembers, and
        /// the collection is released in finally once all groups are built.
        /// </summary>
        private IEnumerable<InternalSystemGroup> GetGroupsAdminApi()
        {
            List<InternalSystemGroup> groups = new List<InternalSystemGroup>();
            AIPCore.DistributionLists lists = null;

            try
            {
                lists = _service.GetGroupWiseDistributionLists();
                foreach (AIPCore.DistributionList distList in lists)
                {
                    // FromDistributionList may yield null, and a null would be added to the list
                    // as it is.
                    groups.Add(this.FromDistributionList(distList));
                }
                return groups;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Getting groups error");
                throw;
            }
            finally
            {
                if (lists != null)
                    Marshal.FinalReleaseComObject(lists);
            }
        }
        /// <summary>
        /// The Select is deferred, so FromAipGroup and its member lookups run only while the caller
        /// enumerates, outside this try, and their errors are not logged here.
        /// </summary>
        private IEnumerable<InternalSystemGroup> GetGroupsAdminRest()
        {
            try
            {
                // Fails before any service call when the 2014 connection settings are incomplete.
                CheckGroupWise2014Configuration();

                return _service.GetGroupWise2014DistributionLists(_configuration).Select(FromAipGroup);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Getting groups error");
                throw;
            }
        }

        private void CheckGroupWise2014Configuration()
        {
            // All three of server address, user name and password must be non-empty.
            if (string.IsNullOrEmpty(_configuration.GroupWiseServerAddress) ||
                string.IsNullOrEmpty(_configuration.GroupwiseUserName) ||
                string.IsNullOrEmpty(_configuration.GroupwisePassword))
            {
                throw new GroupWiseExporterException("GroupWise Server Address, Username and Password are required.");
            }
        }

        private InternalSystemGroup FromAipGroup(ApiGroup group)
        {
            if (group != null)
            {
                // Id and Name keep the raw list name, while ImportId is the normalized form.
                return new InternalSystemGroup()
                {
                    Id = group.Name,
                    ImportId = this.GetValidGroupName(group.Name),
                    Name = group.Name,
                    Description = group.Description,
                    EmailPermission = GroupPermissionLevel.Member,
                    Members = this.GetMembers(group)
                };
            }
            return null;
        }

        private InternalSystemGroup FromDistributionList(AIPCore.DistributionList list)
        {
            if (list != null)
            {
                // Members comes last in the initializer because GetMembers releases the list COM
                // object, which Name and Description must be read from first.
                return new InternalSystemGroup()
                {
                    Id = list.Name,
                    ImportId = this.GetValidGroupName(list.Name),
                    Name = list.Name,
                    Description = list.Description,
                    EmailPermission = GroupPermissionLevel.Member,
                    Members = this.GetMembers(list)
                };
            }
            return null;
        }
    }
}
