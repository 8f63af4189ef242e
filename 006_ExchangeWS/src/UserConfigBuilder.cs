/*
 * Builds one UserConfiguration from a UserRecord and appends it to a caller's list. It chooses
 * given, family and import names by whether the import platform is FileSystem and whether the
 * export is Exchange WS. Every built configuration exports a SharePoint site, processes only the
 * user and documents, and gets a fresh 10-character password. SplitFullName supplies the name
 * parts for non-FileSystem imports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mireza.Common;
using mireza.Migration.Core;
using NLog;

/// <summary>
/// Builds user configurations from user records.
/// </summary>
internal sealed class UserConfigBuilder
{
    /// <summary>
    /// logutil instance Field
    /// </summary>
    private static Logger logger = LogManager.GetLogger(StringTable.xp(1968585921));
    /// <summary>
    /// Initializes a new instance of the <see cref="UserConfigBuilder" /> class.
    /// </summary>
    public UserConfigBuilder()
    {
    }

    /// <summary>
    /// Adds a user configuration built from the user record.
    /// </summary>
    /// <param name="config">The config.</param>
    /// <param name="list">The list.</param>
    /// <param name="user">The user record.</param>
    public static void AddUserConfiguration(Configuration config, List<UserConfiguration> list, UserRecord user)
    {
        string givenName = StringTable.xp(1968693200);
        string familyName = string.Empty;
        if (config.MigrationPlatformImport != MigrationPlatformImport.FileSystem)
        {
            // For non-FileSystem imports the full name is split into first word and remainder;
            // FileSystem imports keep the table default given name and put the whole name in
            // familyName.
            SplitFullName(user.Name, out givenName, out familyName);
        }
        else
        {
            familyName = user.Name;
        }

        string importName = string.Empty;
        if (config.IsExchangeWsExport())
        {
            if (!string.IsNullOrEmpty(user.UserImportName) && config.MigrationPlatformImport == MigrationPlatformImport.FileSystem)
            {
                // With an import name but no server-relative URL, importName stays empty.
                if (!string.IsNullOrEmpty(user.ServerRelativeUrl))
                {
                    // The URL's first two split segments are dropped: "/a/b/c" splits to "", "a",
                    // "b", "c", leaving "b" and "c" to be joined.
                    importName = StringTable.xp(1968661031) + user.UserImportName + StringTable.xp(1968661039) + string.Join(StringTable.xp(1968699479), user.ServerRelativeUrl.Split(new[] { '/' }).Skip(2));
                }
            }
            else if (config.MigrationPlatformImport == MigrationPlatformImport.FileSystem)
            {
                // FileSystem imports without a user import name use the server-relative URL, or a
                // table default when it is empty.
                importName = string.IsNullOrEmpty(user.ServerRelativeUrl) ? StringTable.xp(1968699479) : user.ServerRelativeUrl;
            }
            else
            {
                importName = user.Name;
            }
        }
        else if (user.SiteUrl.Contains(config.SharePointOnPremiseMySiteUrlExport + StringTable.xp(1968699479)) && config.MigrationPlatformImport == MigrationPlatformImport.FileSystem)
        {
            // Applies only to sites under the configured on-premise MySite URL; joining a
            // one-element array yields ServerRelativeUrl as is, without the segment trimming done
            // for Exchange WS exports.
            importName = StringTable.xp(1968661031) + user.UserImportName + StringTable.xp(1968661039) + string.Join(StringTable.xp(1968699479), new[] { user.ServerRelativeUrl });
        }
        else if (config.MigrationPlatformImport == MigrationPlatformImport.FileSystem)
        {
            importName = string.IsNullOrEmpty(user.ServerRelativeUrl) ? StringTable.xp(1968699479) : user.ServerRelativeUrl;
        }
        else
        {
            importName = user.Name;
        }

        // ObjectType follows the import platform, while the export side is always a SharePoint
        // site.
        list.Add(new UserConfiguration(config)
        {
            ObjectType = config.MigrationPlatformImport == MigrationPlatformImport.FileSystem ? UserType.SharePointSite : UserType.User,
            ExportObjectType = UserType.SharePointSite,
            ExportName = user.SiteUrl,
            GivenName = givenName,
            FamilyName = familyName,
            ImportName = importName,
            ProcessMail = false,
            ProcessCalendar = false,
            ProcessContacts = false,
            ProcessUser = true,
            ProcessDocuments = true,
            ProcessNotes = false,
            ProcessSites = false,
            ProcessTasks = false,
            Password = PasswordGenerator.Generate(10)
        });

        logger.Debug(StringTable.xp(1968585760) + user.ToString());
    }

    /// <summary>
    /// Splits the full name into two parts.
    /// </summary>
    /// <param name="fullname">The fullname.</param>
    /// <param name="firstname">The firstname.</param>
    /// <param name="lastname">The lastname.</param>
    private static void SplitFullName(string fullname, out string firstname, out string lastname)
    {
        // Null or empty names give the same default to both parts.
        if (string.IsNullOrEmpty(fullname))
        {
            firstname = StringTable.xp(1968672740);
            lastname = StringTable.xp(1968672740);
            return;
        }

        // Splits on single spaces, so doubled spaces yield empty parts, and a leading space makes
        // firstname empty.
        string[] parts = fullname.Split(new[] { ' ' });
        if (parts.Length >= 0)
        {
            firstname = parts[0];
            // Everything after the first part becomes the last name; e.g. "A B C" gives firstname
            // "A" and lastname "B" and "C" joined and trimmed.
            lastname = string.Join(StringTable.xp(1968690437), parts.Where((string part, int index) => index >= 1)).Trim();
            // A one-word name leaves lastname empty, which is replaced by the same default used
            // for empty input.
            lastname = string.IsNullOrEmpty(lastname) ? StringTable.xp(1968672740) : lastname;
            return;
        }

        firstname = StringTable.xp(1968672740);
        lastname = StringTable.xp(1968672740);
    }
}
