/*
 * Exports GroupWise distribution lists as InternalSystemGroup records, taking one of two paths
 * depending on whether the configured platform is older than Gw2014: a COM admin object model
 * (DistributionList, DLMembers) or a 2014 service API returning ApiGroup and ApiUser items. The
 * constructor and every GetGroups call run Initialize, which creates a new GroupWiseService and,
 * for the older path only, connects it. Each group becomes one record whose ImportId is a
 * normalized lowercase form of its name. Members are built from name, post office and domain
 * triples or, for external users, from their address format. Member ids that fail
 * StringUtil.IsValidEmail go through GroupWiseUserResolver.GetDelegate, and COM collections are
 * released with FinalReleaseComObject after use.
 */
namespace mireza.Migration.GroupWise
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using Core;
    using Core.Groups;
    using NLog;
    using mireza.Common;
    using Interop.AdminTypeLibrary;

    /// <inheritdoc />
    public class GroupWiseGroupsExporterHelper : BaseGroupExporterHelper
    {
        /// <summary>
        ///     GroupWise Admin SOAP API/Rest API service
        /// </summary>
        private GroupWiseService _service;

        /// <summary>
        ///     NLog Logger instance.
        /// </summary>
        private readonly Logger _logger =
            LogManager.GetLogger("GroupWiseGroupsExporterHelper");

        /// <summary>
        ///     Public paramterized constructor of GroupWiseGroupsExporterHelper class.
        /// </summary>
        /// <param name="configuration">Configuration instance.</param>
        public GroupWiseGroupsExporterHelper(Configuration configuration
            ) : base(configuration)
        {
            // A failure to connect to the older admin API surfaces here, at construction. GetGroup
            // does not reinitialize, so it relies on the service created by this call.
            Initialize();
        }

        /// <summary>
        /// Initializes the helper logic.
        /// </summary>
        /// <exception cref="Exception"></exception>
        private void Initialize()
        {
            try
            {
                // Each run replaces any earlier service instance. For Gw2014 and later no
                // connection is made here; those calls pass _configuration on every request
                // instead.
                _service = new GroupWiseService();
                // GetGroup and GetGroups use the same comparison to pick between the COM path and
                // the 2014 path.
                if (_configuration.MigrationPlatform < MigrationPlatform.Gw2014)
                {
                    // A non-empty admin domain path takes precedence; otherwise the connection is
                    // made by distinguished name from the domain and tree settings.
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
                // The exception is logged and then rethrown unchanged, so the constructor or
                // GetGroups caller still sees the original error.
                throw;
            }
        }

        /// <inheritdoc />
        public override IEnumerable<InternalSystemGroup> GetGroups()
        {
            // Reinitializing replaces the service built by the constructor, so on the older path
            // every listing call opens a fresh connection.
            this.Initialize();

            if (_configuration.MigrationPlatform < MigrationPlatform.Gw2014)
            {
                return this.GetGroupsAdminApi();
            }

            return this.GetGroupsAdminRest();
        }

        /// <summary>
        /// Return the <see cref="InternalSystemGroup" /> instance associated with the specific group identifier if exists
        /// Return <c>null</c> if the group is not exists.
        /// </summary>
        /// <param name="groupId">The unique identifier of the group</param>
        /// <returns>
        /// Return the <see cref="InternalSystemGroup" /> instance associated with the specific group identifier if exists
        /// Return <c>null</c> if the group is not exists.
        /// </returns>
        public override InternalSystemGroup GetGroup(string groupId)
        {
            InternalSystemGroup result = null;

            try
            {
                if (_configuration.MigrationPlatform < MigrationPlatform.Gw2014)
                {
                    // The COM lookup may yield null, in which case result stays null and the
                    // method returns null.
                    var distributionList = _service.GetGroupWiseDistributionList(groupId);
                    if (distributionList != null)
                    {
                        result = this.FromDistributionList(distributionList);
                    }
                }
                else
                {
                    // GW2014
                    var distributionList = _service.GetGroupWise2014DistributionList(_configuration, groupId);
                    // FromAipGroup returns null for a null ApiGroup, so a missing group also ends
                    // as null. This path does not call CheckGroupWise2014Configuration.
                    result = this.FromAipGroup(distributionList);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Get group error");
                throw;
            }

            return result;
        }

        /// <summary>
        /// Get the group members collection from the specific <see cref="DistributionList"/> instance
        /// </summary>
        /// <param name="list">The <see cref="DistributionList" /> instance </param>
        /// <returns>The group members collection</returns>
        private List<InternalSystemGroupMember> GetMembers(DistributionList list)
        {
            // Both the membership collection and the passed-in list are released in the finally
            // block, so the caller must not touch the DistributionList after this returns.
            List<InternalSystemGroupMember> result = new List<InternalSystemGroupMember>();

            DLMembers membership = null;
            try
            {
                membership = list.Membership;
                foreach (DLMember member in membership)
                {
                    InternalSystemGroupMember entity = null;
                    // Post office members are skipped; entity stays null and nothing is added.
                    if (member.MemberType != ObjTypeConstants.OBJ_TYPE_POST_OFFICE)
                    {
                        // Non-GroupWise resources get an id of name, post office and domain joined
                        // by dots, for example "room1.po1.dom1".
                        if (member.MemberType == ObjTypeConstants.OBJ_TYPE_NON_GW_RESOURCE)
                        {
                            entity = new InternalSystemGroupMember
                            {
                                MemberId = member.Member.Name + "." + member.Member.PostOffice.Name + "." + member.Member.Domain.Name,
                                DirectMember = true,
                                MemberType = "MEMBER"
                            };
                        }
                        else
                        {
                            // User or User external; nested lists and GroupWise resources are skipped
                            var user = member.Member as User;
                            // Members that are not User objects, such as nested lists and
                            // GroupWise resources, are skipped.
                            if (user == null)
                            {
                                continue;
                            }

                            if (user.External)
                            {
                                // If the User3 cast or the address build throws, the error is only
                                // logged. Entity stays null and that member is dropped while the
                                // loop continues.
                                try
                                {
                                    var user3 = (User3)user;
                                    entity = GetExternalEntityGroupMember(user3);
                                }
                                catch (Exception e)
                                {
                                    _logger.Error(e, "Get external group member error");
                                }
                            }
                            else
                            {
                                entity = new InternalSystemGroupMember
                                {
                                    MemberId = member.Member.Name + "." + member.Member.PostOffice.Name + "." + member.Member.Domain.Name,
                                    DirectMember = true,
                                    MemberType = "MEMBER"
                                };
                            }
                        }
                    }

                    if (entity != null)
                    {
                        // Ids that pass the email check are kept as they are. Others, such as
                        // dotted triples, must be mapped by the resolver.
                        if (!StringUtil.IsValidEmail(entity.MemberId))
                        {
                            // Filter out the invalid email users/resources or DLs 
                            string importName = null;
                            // When the resolver finds no mapping, the member is dropped here. The
                            // ApiGroup overload instead falls back to an address built from the
                            // import domain.
                            if (!GroupWiseUserResolver.GetDelegate(_configuration, entity.MemberId, ref importName))
                            {
                                continue;
                            }

                            entity.MemberId = importName;
                            result.Add(entity);
                        }
                        else
                        {
                            result.Add(entity);
                        }
                    }
                }
            }
            finally
            {
                // There is no catch block, so an exception during enumeration still propagates
                // after both COM objects are released.
                if (membership != null)
                {
                    Marshal.FinalReleaseComObject(membership);
                }

                if (list != null)
                {
                    Marshal.FinalReleaseComObject(list);
                }
            }

            return result;
        }

        /// <summary>
        /// Only members whose Type equals "USER" (ordinal, case-sensitive) are kept; every other
        /// type is skipped.
        /// </summary>
        private List<InternalSystemGroupMember> GetMembers(ApiGroup list)
        {
            List<InternalSystemGroupMember> result = new List<InternalSystemGroupMember>();
            // Members are fetched from the service once per group, so listing N groups makes N
            // member requests.
            List<ApiUser> users = _service.GetGroupWise2014GroupMembers(_configuration, list);

            foreach (ApiUser user in users)
            {
                InternalSystemGroupMember entity = null;
                if ("USER".Equals(user.Type))
                {
                    entity = new InternalSystemGroupMember
                             {
                                 MemberId = user.Name + "." + user.PostOfficeName + "." + user.DomainName,
                                 DirectMember = true,
                                 MemberType = "MEMBER"
                             };
                }

                if (null == entity)
                {
                    continue;
                }

                if (!StringUtil.IsValidEmail(entity.MemberId))
                {
                    string importName = null;
                    if (!GroupWiseUserResolver.GetDelegate(_configuration, entity.MemberId, ref importName))
                    {
                        // The fallback id is the user name followed by "@" and the configured
                        // ImportDomain, so unresolved users are still exported.
                        entity.MemberId = user.Name + "@" + _configuration.ImportDomain;
                        result.Add(entity);
                    }
                    else
                    {
                        entity.MemberId = importName;
                        result.Add(entity);
                    }
                }
                else
                {
                    result.Add(entity);
                }
            }

            return result;
        }

        /// <summary>
        /// Convert the specific group name to a valid group name.
        /// </summary>
        /// <param name="name">The group name</param>
        /// <returns>The valid group name</returns>
        private string GetValidGroupName(string name)
        {
            // Letters and digits are kept. Dots and spaces become a single '.', '-' and '_' are
            // kept unless they would repeat, and every other character is dropped. For example,
            // "My  Group_1" becomes "my.group_1". A null name throws at name.Length.
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (char.IsLetterOrDigit(c))
                {
                    sb.Append(c);
                }
                else
                {
                    // The sb.Length check drops leading separators, and the last-character check
                    // collapses runs of dots and spaces into one '.'.
                    if ((c == '.' || c == ' ') && sb.Length > 0 && sb[sb.Length - 1] != '.')
                    {
                        sb.Append('.');
                    }
                    else
                    {
                        // Reached for a dot or space that was suppressed, but those fail this test
                        // and are dropped. A '-' or '_' is added only when it does not directly
                        // repeat itself, so "a--b" gives "a-b", while "a-_b" keeps both.
                        if ((c == '-' || c == '_') && sb.Length > 0 && sb[sb.Length - 1] != c)
                        {
                            sb.Append(c);
                        }
                    }
                }
            }
            return sb.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// Get <see cref="InternalSystemGroupMember"/> instance by specific <see cref="User3"/> instance.
        /// </summary>
        /// <param name="user">The user instance.</param>
        /// <returns>The <see cref="InternalSystemGroupMember"/> instance</returns>
        private static InternalSystemGroupMember GetExternalEntityGroupMember(User3 user)
        {
            // The local part is built according to the user's AddressFormat, then "@" and
            // InternetDomainName are appended and the result is lowercased. For example, with
            // AF_FIRST_LAST, given name "First" and surname "Last" give "first.last@" followed by
            // the domain.
            StringBuilder sb = new StringBuilder();

            // A format not listed here leaves the local part empty, so the id begins with "@".
            switch (user.AddressFormat)
            {
                case AddressFormatConstants.AF_FIRST_LAST:
                    sb.Append(user.GivenName);
                    // The dot is added only when a given name was written, so a missing given name
                    // yields just the surname.
                    if (sb.Length > 0)
                    {
                        sb.Append(".");
                    }
                    sb.Append(user.Surname);
                    break;

                case AddressFormatConstants.AF_FULL_NAME:
                case AddressFormatConstants.AF_USER_DEFINED:
                    if (user.Name != null)
                    {
                        // Spaces in the name become dots, so "First Last" gives "first.last" after
                        // lowercasing.
                        sb.Append(user.Name.Replace(" ", "."));
                    }
                    break;

                case AddressFormatConstants.AF_FIRST_INI_LAST:
                    //First character of the FirstName of the user
                    if (!string.IsNullOrEmpty(user.GivenName))
                    {
                        // Only the first character of the given name is used, so "First" and
                        // "Last" give "f.last".
                        sb.Append(user.GivenName.Substring(0, 1));
                    }

                    if (sb.Length > 0)
                    {
                        sb.Append(".");
                    }

                    sb.Append(user.Surname);
                    break;

                case AddressFormatConstants.AF_LAST_FIRST:
                    sb.Append(user.Surname);
                    // A missing surname means no dot, and the given name stands alone.
                    if (sb.Length > 0)
                    {
                        sb.Append(".");
                    }
                    sb.Append(user.GivenName);
                    break;

                case AddressFormatConstants.AF_LAST_ONLY:
                    sb.Append(user.Surname);
                    break;

                // This joins the account id and the post office name, as in "acct.po1".
                case AddressFormatConstants.AF_ACCOUNTID_POSTOFFICE:
                    sb.Append(user.AccountID);
                    sb.Append(".");
                    sb.Append(user.PostOffice.Name);
                    break;

                case AddressFormatConstants.AF_ACCOUNT_ID:
                    sb.Append(user.AccountID);
                    break;
            }

            // The domain is appended in every case, including when no format matched.
            sb.Append("@");
            sb.Append(user.InternetDomainName);

            return new InternalSystemGroupMember
            {
                MemberId = sb.ToString().ToLowerInvariant(),
                DirectMember = true,
                MemberType = "MEMBER"
            };
        }

        /// <summary>
        ///     Get the groups collection by GroupWise SOAP API.
        /// </summary>
        /// <returns>The groups collection.</returns>
        private IEnumerable<InternalSystemGroup> GetGroupsAdminApi()
        {
            List<InternalSystemGroup> results = new List<InternalSystemGroup>();
            DistributionLists distributionLists = null;
            try
            {
                // The collection is released in the finally block. Each DistributionList in it is
                // released inside GetMembers as FromDistributionList builds the record.
                distributionLists = _service.GetGroupWiseDistributionLists();

                foreach (DistributionList list in distributionLists)
                {
                    results.Add(FromDistributionList(list));
                }

                // The finally block runs before this list is returned, so the COM collection is
                // already released when the caller receives the results.
                return results;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Getting groups error");
                throw;
            }
            finally
            {
                if (distributionLists != null)
                {
                    Marshal.FinalReleaseComObject(distributionLists);
                }
            }
        }

        /// <summary>
        /// Get the groups collection by GroupWise Rest API.
        /// </summary>
        /// <returns>The groups collection.</returns>
        private IEnumerable<InternalSystemGroup> GetGroupsAdminRest()
        {
            try
            {
                // Missing address or credentials throw before any service call. The error is
                // caught below, logged and rethrown.
                this.CheckGroupWise2014Configuration();
                var list = _service.GetGroupWise2014DistributionLists(_configuration);
                // Select is lazy, so FromAipGroup and the per-group member fetch run only when the
                // caller enumerates. That is outside this try/catch, so errors raised then are not
                // logged here.
                return list.Select(this.FromAipGroup);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Getting groups error");
                throw;
            }
        }

        /// <summary>
        /// Checks for the GroupWise 2014 configuration settings.
        /// </summary>
        /// <exception cref="Exception">GroupWise Server Address, Username and Password are required.</exception>
        private void CheckGroupWise2014Configuration()
        {
            // Check settings
            if (string.IsNullOrEmpty(this._configuration.GroupWiseServerAddress) ||
                string.IsNullOrEmpty(this._configuration.GroupwiseUserName) || string.IsNullOrEmpty(this._configuration.GroupwisePassword))
            {
                // A plain Exception is thrown. It is logged and rethrown by GetGroupsAdminRest.
                throw new Exception("GroupWise Server Address, Username and Password are required.");
            }
        }

        /// <summary>
        /// Returns an <see cref="InternalSystemGroup"/> item from the specified <see cref="ApiGroup"/> item.
        /// </summary>
        /// <param name="group">The <see cref="ApiGroup" /> item</param>
        /// <returns>an <see cref="InternalSystemGroup"/> item</returns>
        private InternalSystemGroup FromAipGroup(ApiGroup group)
        {
            // A null ApiGroup gives null rather than an empty group.
            if (group != null)
            {
                // Id and Name keep the raw group name, and ImportId holds its normalized form.
                // EmailPermission is always All on this path.
                return new InternalSystemGroup
                       {
                           Id = group.Name,
                           ImportId = this.GetValidGroupName(group.Name),
                           Name = group.Name,
                           Description = group.Description,
                           EmailPermission = GroupPermissionLevel.All,
                           Members = GetMembers(group)
                       };
            }

            return null;
        }

        /// <summary>
        /// Returns an <see cref="InternalSystemGroup"/> item from the specified <see cref="DistributionList"/> item.
        /// </summary>
        /// <param name="list">The <see cref="DistributionList" /> to transform.</param>
        /// <returns>an <see cref="InternalSystemGroup"/> item</returns>
        private InternalSystemGroup FromDistributionList(DistributionList list)
        {
            if (list != null)
            {
                // Object initializers assign in the order written, so Name and Description are
                // read before GetMembers releases the COM list.
                return new InternalSystemGroup
                {
                    Id = list.Name,
                    ImportId = GetValidGroupName(list.Name),
                    Name = list.Name,
                    Description = list.Description,
                    EmailPermission = GroupPermissionLevel.All,
                    Members = GetMembers(list)
                };
            }

            return null;
        }
    }
}
