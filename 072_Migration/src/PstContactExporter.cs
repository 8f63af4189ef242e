using System;
using System.Linq;
using mireza.Common;
using mireza.Common.DI;
using mireza.Migration.Core;
using Independentsoft.Pst;
using NLog;

/// <summary>
/// Exports PST contacts into the migration store, with the same skip rules and result codes as
/// the other PST item exporters.
/// </summary>
internal sealed class PstContactExporter : PstItemExporterBase<Contact>
{
    private static readonly Logger logger = LogManager.GetLogger("Migration.Pst.Contacts");

    private readonly HybridSet<string> replicatedItems = new HybridSet<string>(false);

    public PstContactExporter(Configuration configuration, UserConfiguration user, UserStatistics statistics) : base(configuration)
    {
        _user = user;
        userStatistics = statistics;
        _userId = user.ImportName;
    }

    public static string BuildItemKey(string entryId, string userId)
    {
        return string.Format("contact_{0}_{1}", entryId, userId);
    }

    /// <summary>An empty folder name means the user's main address book.</summary>
    public override void CreateAddressBook(Folder folder, string folderName)
    {
        var book = new InternalAddressBook(_configuration, _userId)
        {
            Name = string.IsNullOrEmpty(folderName) ? InternalAddressBook.MAIN_CONTACTS_FOLDER : folderName,
            UserId = _userId
        };
        // An address book of that name stored before is kept; only a new name is saved.
        if (book.GetExistingId() == null) book.Save(false);
    }

    public override void ExportItem(Contact item, UserStatistics statistics, Folder folder, string folderName)
    {
        var itemKey = BuildItemKey(Convert.ToBase64String(item.EntryId ?? BitConverter.GetBytes(item.Id)), _userId);

        if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _userId, itemKey))
        {
            ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, itemKey, _userId, MessageType.Contact, true, true, "Already migrated");
            return;
        }

        if (!replicatedItems.Add(itemKey)) return;

        var result = new ItemResultExport(_configuration, _userId)
        {
            Id = itemKey,
            UserId = _userId,
            DetailedType = MessageType.Contact.ToString()
        };

        try
        {
            var contact = new InternalContact(_configuration, _userId) { Id = itemKey };
            var saved = true;
            if (!contact.Exists())
            {
                contact = ConvertContact(item, itemKey, folderName);
                result.Details = string.Format("Contact {0} has been processed", contact.DisplayName);
                saved = contact.Save();
                contactsCreated++;
            }
            else
            {
                result.Code = 201;
                result.Reason = "Already exists";
            }

            if (saved)
            {
                result.Save(true, true);
                statistics.ContactExportSuccess++;
            }
        }
        catch (Exception e)
        {
            statistics.ContactExportFailure++;
            result.Code = 500;
            result.Reason = e.Message;
            result.Save(true, true);
            logger.Warn(e, "Error exporting contact {0}", itemKey);
        }
    }

    private InternalContact ConvertContact(Contact item, string itemKey, string folderName)
    {
        var contact = new InternalContact(_configuration, _userId)
        {
            Id = itemKey,
            UserId = _userId,
            AddressBook = string.IsNullOrEmpty(folderName) ? InternalAddressBook.MAIN_CONTACTS_FOLDER : folderName,
            ForeName = item.GivenName ?? string.Empty,
            SurName = item.Surname ?? string.Empty,
            Organisation = item.CompanyName ?? string.Empty,
            Title = item.JobTitle ?? string.Empty,
            EmailAddress = item.Email1Address ?? string.Empty,
            MobilePhoneNumber = item.MobilePhone ?? string.Empty,
            HomePhoneNumber = item.HomePhone ?? string.Empty,
            OfficePhoneNumber = item.BusinessPhone ?? string.Empty,
            Comments = item.Body ?? string.Empty,
            HtmlComments = item.BodyHtmlText ?? string.Empty
        };

        foreach (var address in new[] { item.Email1Address, item.Email2Address }.Where(a => !string.IsNullOrEmpty(a)))
            contact.EmailAddresses.Add(address);

        contact.DisplayName = !string.IsNullOrEmpty(item.DisplayName) ? item.DisplayName : contact.BuildDisplayName();
        return contact;
    }
}
