/*
 * Holds a result model and an exception type for Microsoft 365 group handling, plus static checks
 * on group fields before they are sent to Graph. IsValidMailNickname runs its checks in order:
 * empty input, total length, count of '@', the leading or trailing dot on the name part, then a
 * character regex. It returns at the first check that fails. A valid input returns the name part,
 * not the original string. The description and display name checks only cap the length, and they
 * accept null.
 */
using mireza.Common;
using mireza.Common.Exceptions;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using InternalO365Group = mireza.Migration.Core.InternalO365Group;

namespace mireza.Migration.SharePoint.O365Group
{
    /// <summary>
    /// Each flag and the group are set independently; nothing in this class keeps them consistent
    /// with each other.
    /// </summary>
    public class CheckExistCreateGroupResult
    {
        public bool IsDirectMigrationFinalized { get; set; }

        public InternalO365Group Group { get; set; }

        public bool GroupIdExistsInMigrationHistory { get; set; }

        public bool GroupExistsInDestination { get; set; }
    }

    [Serializable]
    public class MicrosoftGroupTeamException : Exception
    {
        public MicrosoftGroupTeamException()
        {
        }

        /// <summary>
        /// Unlike the exporter and importer exceptions, this one passes its message to the base
        /// unchanged, without ExceptionMessageBuilder.
        /// </summary>
        public MicrosoftGroupTeamException(string message)
            : base(message)
        {
        }

        public MicrosoftGroupTeamException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected MicrosoftGroupTeamException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }

    public static class MicrosoftGroupTeamValidator
    {
        public const int MICROSOFT_GROUP_DESCRIPTION_MAX_LENGTH = 1024;

        public const int MICROSOFT_GROUP_NAME_MAX_LENGTH = 256;

        /// <summary>
        /// This message is text for callers to show. IsValidMailNickname does not use it, and its
        /// regex allows a smaller character set than the message lists.
        /// </summary>
        public const string MICROSOFT_GROUP_MAIL_NICKNAME_MESSAGE = "MailNickname should not exceed 64 characters in length and only contain characters in the ASCII character set 0-127 except the following: \" @ ( ) \\ [ ] ; : . <> , SPACE";

        /// <summary>
        /// Only ASCII letters, digits, hyphen, underscore and dot match, so a space, '@' or
        /// brackets in the name part cause a rejection.
        /// </summary>
        private static readonly Regex mailNicknameRegex = new Regex(@"^[a-zA-Z0-9\-_\.]+$");

        /// <summary>
        /// Validates the mail nickname based on the Microsoft Graph API rules for group names.
        /// https://learn.microsoft.com/en-us/graph/api/group-update?view=graph-rest-1.0&tabs=http#request-body
        /// </summary>
        public static (bool IsValid, string mailNickname) IsValidMailNickname(string inputEmail)
        {
            if (string.IsNullOrEmpty(inputEmail))
            {
                // Every failed check returns null as the nickname, so callers must read IsValid
                // before they use the second value.
                return (false, null);
            }

            // The 64 limit is measured on the whole input, before the name part is taken. A
            // 70-character address with a 10-character name part is still rejected.
            if (inputEmail.Length > 64)
            {
                return (false, null);
            }

            var atCharCount = inputEmail.Count(c => c == '@');
            // A single '@' is allowed, so both a bare name and an address in the form name@domain
            // reach the next step.
            if (atCharCount >= 2)
            {
                return (false, null);
            }

            var trimmedInput = inputEmail.GetEmailNamePart();
            // The dot check runs on the result of GetEmailNamePart, not on the raw input.
            if (trimmedInput.StartsWith(".") || trimmedInput.EndsWith("."))
            {
                return (false, null);
            }

            // Regex is safeguard for most allowed characters in the Microsoft Graph API.
            if (!mailNicknameRegex.IsMatch(trimmedInput))
            {
                return (false, null);
            }

            // The returned nickname is the name part. For valid input this may be shorter than
            // inputEmail.
            return (true, trimmedInput);
        }

        /// <summary>
        /// Validates the description based on the Microsoft Graph API rules for group names.
        /// https://learn.microsoft.com/en-us/graph/api/group-update?view=graph-rest-1.0&tabs=http#request-body
        /// </summary>
        public static bool IsValidDescription(string description)
        {
            // Can be empty or null
            return description == null || description.Length <= MICROSOFT_GROUP_DESCRIPTION_MAX_LENGTH;
        }

        /// <summary>
        /// Validates the display name based on the Microsoft Graph API rules for group names.
        /// https://learn.microsoft.com/en-us/graph/api/group-update?view=graph-rest-1.0&tabs=http#request-body
        /// </summary>
        public static bool IsValidDisplayName(string displayName)
        {
            // Null and empty strings both pass, and so does a name of exactly 256 characters; 257
            // characters fail.
            return displayName == null || displayName.Length <= MICROSOFT_GROUP_NAME_MAX_LENGTH;
        }
    }
}
