/*
 * Turns the Dropbox team member list into user configurations for migration. The constructor
 * rejects a null configuration and builds a service reader from it and the given init arguments;
 * GetAllUsers reads the team list through that reader and maps each member that has an email into
 * a user with lowercased names, name parts, user types and a generated password.
 */
using mireza.Common;
using mireza.Migration.Core;
using static mireza.Migration.Dropbox.Models.V2.DropboxTeamMember;
using System.Collections.Generic;

namespace mireza.Migration.Dropbox
{
    public class DropboxAdminService
    {

        private IDropboxServiceReader _service;

        private Configuration _config;

        public DropboxAdminService(Configuration configuration, DropboxServiceInitArgs dropboxServiceInitArgs)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            _config = configuration;

            _service = new DropboxServiceReader(_config, dropboxServiceInitArgs);
        }

        public List<UserConfiguration> GetAllUsers()
        {
            List<Member> memberList = _service.GetTeamList();

            List<UserConfiguration> userList = new List<UserConfiguration>();

            foreach (var member in memberList)
            {
                var profile = member?.Profile;
                if (member != null && !string.IsNullOrEmpty(profile.Email))
                {
                    userList.Add(new UserConfiguration(_config)
                    {
                        ExportName = profile.Email.ToLowerInvariant(),
                        ImportName = StringUtil.GetEmailNamePart(profile.Email).ToLowerInvariant(),
                        GivenName = profile.Name == null ? string.Empty : profile.Name.GivenName,
                        FamilyName = profile.Name?.Surname == null ? string.Empty : profile.Name.Surname,
                        ObjectType = UserType.User,
                        ExportObjectType = UserType.User,
                        ProcessDocuments = true,
                        Password = PasswordGenerator.Generate(10)
                    });
                }
            }

            return userList;
        }
    }
}
