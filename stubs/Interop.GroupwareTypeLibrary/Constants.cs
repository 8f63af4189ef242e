// Stand-in for the GroupWise object API: the constant sets that the callers name (values are
// this stand-in's own; items store them by name).
namespace Interop.GroupwareTypeLibrary
{
    public enum AccountPropertiesConstants { AccountLastError, AcctPropError, LASTDIAGNOSTICTOPIC }
    public enum AddressBookSubtypeConstants { AddressBookSubtypePUBLIC, gwFrequentRecipientsAndDocRefAddressBook }
    public enum AddressBookTypeConstants { ADDRESSBOOK_SYSTEM, gwSystemABType, gwUserABType }
    public enum AddressFormatConstants { FML_GIVEN_SURNAME, FML_MF, FML_MF_FIRST_INITIAL, FML_NONE, FML_SURNAME, FML_SURNAME_GIVEN, FML_USERID, FML_USERID_PO }
    public enum AddressTargetTypeConstants { GWMAIL_BC, GWMAIL_CC, GWMAIL_TO }
    public enum AddressTypeConstants { AddressGroup, AddressInternetAddress, AddressInternetAddressNoSend, agiDistributionList, agiResource, agiUser }
    public enum AttachmentTypeConstants { GWOBJ_EMBEDDEDOBJECT, GWOBJ_FILE, GWOBJ_MESSAGE, GWOBJ_URL }
    public enum FieldTypeConstants { FieldTypeString, GWFT_STRING }
    public enum FolderTypeConstants { CABINET_FOLDER, CALENDAR_FOLDER, CHECKLIST_FOLDER, CONTACTS_FOLDER, FOLDER_TYPE_EXTERNAL_USER, FolderTypePersonal, GWFOLDER_MAIL, GWFOLDER_MAILCABINET, GWFOLDER_SHARECALENDAR, GWFOLDER_TASK, MAILBOX_FOLDER, MESSAGE_FOLDER, NATIVE_EVENTS_FOLDER, PERSONAL_ITEMS_FOLDER, ROOT_FOLDER, eAddressBook, eDistributionListFolder, eMailFolder, eTrashFolder, gwChecklist, olFolder }
    public enum MessageBoxTypeConstants { GWBOX_SENT, MAILBOX_OUT }
    public enum MessagePriorityConstants { GWMAIL_PRI_HIGH }
    public enum ObjTypeConstants { OBJ_TYPE_DISTRIBUTION_LIST, OBJ_TYPE_POST_OFFICE }
    public enum QuickMessagesCreationConstants { QM_ALL_MESSAGES_IN_SINGLE_LEVEL_SORTED_BY_DATE_CREATED_DESCENDING, eMessagesBothReceivedAndSent }
    public enum RuleActionConstants { egwRuleActionApplyToFolder, egwRuleActionDelete, egwRuleActionMarkRead, egwRuleActionMove }
    public enum RuleConstants { egwNewItem }
    public enum SharedFolderConstants { SHAREDFOLDER_INCOMING, gwSharedFolderExternal, olSharedIncoming }
    public enum SignatureAutoDisplayConstants { egwSignatureAutoDisplayNone, egwSignatureAutoDisplayNewMails }
    public enum SignatureTypeConstants { egwSignatureTypeHtml, egwSignatureTypePlain }
    public enum TimeBlockConstants { GWFB_BUSY, GWFB_FREE, GWFB_NOINFORMATION, GWFB_OUTOFOFFICE }
}
