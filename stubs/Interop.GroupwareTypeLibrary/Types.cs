// Stand-in for the GroupWise object API (Interop.GroupwareTypeLibrary). The numbered interfaces of
// the COM library are classes here, each later version deriving from the earlier one, so that the
// callers' casts between versions hold for the objects this stand-in makes (always the latest).
namespace Interop.GroupwareTypeLibrary
{
    public partial class Application3 { }
    public partial class Account8 { }
    public partial class Account9 : Account8 { }
    public partial class Folder6 { }
    public partial class DIGWFolder : Folder6 { }
    public partial class DIGWFolder6 : DIGWFolder { }
    public partial class Message2 { }
    public partial class Mail4 : Message2 { }
    public partial class Mail7 : Mail4 { }
    public partial class Mail8 : Mail7 { }
    public partial class Appointment6 : Message2 { }
    public partial class Appointment7 : Appointment6 { }
    public partial class Task5 : Message2 { }
    public partial class Task8 : Task5 { }
    public partial class Note7 : Message2 { }
    public partial class QuickMessage2 { }
    public partial class AddressBook { }
    public partial class AddressBook3 : AddressBook { }
    public partial class AddressBookEntry4 { }
    public partial class AddressBookEntries2 { }
    public partial class GroupMember { }
    public partial class Fields { }
    public partial class Field2 { }
    public partial class FieldDefinition2 { }
    public partial class Trash { }
    public partial class TrashEntry { }
    public partial class DistributionList { }
    public partial class DistributionLists { }
    public partial class Attachment2 { }
    public partial class FormattedText2 { }
    public partial class AccountRights { }
    public partial class RuleAction { }
}
