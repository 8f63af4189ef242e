using AutoMapper;
using mireza.Migration.Core;
using mireza.Migration.Core.Events;
using PoweredBy.DataAccess.Entities;
using PoweredBy.Domain.Models;
using PoweredBy.Web.Models.Admin;
using PoweredBy.Web.Models.Appstore;
using PoweredBy.Web.Models.Migration;
using PoweredBy.Web.Models.Migration.Reports;
using PoweredBy.Web.Models.Migration.Settings;
using PoweredBy.Web.Models.Profiles;
using System.Collections.Generic;

namespace PoweredBy.Web.App_Start
{
    /// <summary>
    /// AutoMapper configuration.
    /// </summary>
    public partial class AutoMapperConfiguration
    {
        #region Special Folders Mapping List

        /// <summary>
        ///  Determines which special folders are excluded in ImapSourceMap.
        /// </summary>
        private static readonly List<string> ExcludeImapSourceMap =
            new List<string>
            {
                nameof(ImapSpecialFolderType.CalendarFolder),
                nameof(ImapSpecialFolderType.ContactsFolder),
                nameof(ImapSpecialFolderType.TasksFolder),
                nameof(ImapSpecialFolderType.NotesFolder),
                nameof(ImapSpecialFolderType.SentItemsFolder),
                nameof(ImapSpecialFolderType.DeletedItemsFolder)
            };

        /// <summary>
        /// Determines which special folders are included in ImapSourceMap.
        /// </summary>
        private static readonly List<string> IncludeImapSourceMap =
            new List<string>
            {
                ImapSpecialFolderType.SentItemsFolder.ToString(),
                ImapSpecialFolderType.DeletedItemsFolder.ToString(),
                ImapSpecialFolderType.MailFolder.ToString(),
                ImapSpecialFolderType.OutboxFolder.ToString()
            };

        /// <summary>
        ///  Determines which special folders are excluded in IMAP.
        /// </summary>
        private static readonly List<string> ExcludeSpecialFolderForIMAP =
            new List<string>
            {
                nameof(ImapSpecialFolderType.CalendarFolder),
                nameof(ImapSpecialFolderType.ContactsFolder),
                nameof(ImapSpecialFolderType.TasksFolder),
                nameof(ImapSpecialFolderType.NotesFolder)
            };

        /// <summary>
        /// Special folder names.
        /// </summary>
        private static readonly List<string> SpecialFolderNames =
            new List<string>
            {
                "",
                "",
                "",
                ""
            };

        /// <summary>
        /// Determines which special folders are excluded in ImapTargetMap.
        /// </summary>
        private static readonly List<string> ExcludeImapTargetMap =
            new List<string>
            {
                nameof(ImapSpecialFolderType.CalendarFolder),
                nameof(ImapSpecialFolderType.ContactsFolder),
                nameof(ImapSpecialFolderType.TasksFolder),
                nameof(ImapSpecialFolderType.NotesFolder),
                nameof(ImapSpecialFolderType.SentItemsFolder),
                nameof(ImapSpecialFolderType.DeletedItemsFolder),
                nameof(ImapSpecialFolderType.MailFolder),
                nameof(ImapSpecialFolderType.OutboxFolder),
                "",
                ""
            };

        #endregion
    }
}
