/*
 * Turns the Dropbox team list into migration user configurations. The constructor builds the
 * service reader that GetAllUsers later uses to fetch the members. Each call to GetAllUsers
 * fetches the list again and builds new configuration objects.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Dropbox.Models.V2.DropboxTeamMember;
using System;
using System.Collections.Generic;

namespace mireza.Migration.Dropbox
{
    public class DropboxAdminService
    {
        private IDropboxServiceReader _serviceReader;
        private Configuration _configuration;

        public DropboxAdminService(Configuration configuration, DropboxServiceInitArgs dropboxServiceInitArgs)
        {
            // Only the configuration is checked here; dropboxServiceInitArgs is passed to the
            // reader as it is.
            ThrowIf.Argument.IsNull(configuration, StringTable.jh(-1059226169));
            _configuration = configuration;
            _serviceReader = new DropboxServiceReader(_configuration, dropboxServiceInitArgs);
        }

        public List<UserConfiguration> GetAllUsers()
        {
            List<Member> members = _serviceReader.GetTeamList();
            List<UserConfiguration> users = new List<UserConfiguration>();
            foreach (Member member in members)
            {
                // Null members and members with no email are skipped. Profile itself is
                // dereferenced without a check.
                if (member != null && !string.IsNullOrEmpty(member.Profile.Email))
                {
                    users.Add(new UserConfiguration(_configuration)
                    {
                        ExportName = member.Profile.Email.ToLowerInvariant(),
                        ImportName = StringUtil.GetEmailNamePart(member.Profile.Email).ToLowerInvariant(),
                        GivenName = member.Profile.Name == null ? StringTable.jh(-1059226149) : member.Profile.Name.GivenName,
                        FamilyName = member.Profile.Name == null || member.Profile.Name.Surname == null ? StringTable.jh(-1059226149) : member.Profile.Name.Surname,
                        ObjectType = UserType.User,
                        ExportObjectType = UserType.User,
                        ProcessDocuments = true,
                        Password = PasswordGenerator.Generate(10)
                    });
                }
            }
            return users;
        }
    }
}
