// Stand-in for the GroupWise object API: its collections, one-based as in the COM library.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Interop.GroupwareTypeLibrary
{
    public class GwCollection<T> : ICollection<T>
    {
        internal readonly List<T> List = new List<T>();

        public int Count => List.Count;

        /// <summary>The item at a one-based index.</summary>
        public T Item(int index) => index >= 1 && index <= List.Count ? List[index - 1] : throw new System.ArgumentOutOfRangeException(nameof(index));

        public void Add(T item) => List.Add(item);
        public void Clear() => List.Clear();
        public bool Contains(T item) => List.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => List.CopyTo(array, arrayIndex);
        public bool Remove(T item) => List.Remove(item);
        public bool IsReadOnly => false;
        public IEnumerator<T> GetEnumerator() => List.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => List.GetEnumerator();
    }

    public class Folders : GwCollection<Folder6> { }
    public class MessageList : GwCollection<Message2> { }
    public class QuickMessages : GwCollection<QuickMessage2> { }
    public class Attachments : GwCollection<Attachment2>
    {
        private Message2 _parent;

        /// <summary>The message the attachments belong to.</summary>
        public Message2 Parent { get => _parent; internal set { _parent = value; foreach (var a in List) a.Parent = this; } }
    }
    public class Recipients : GwCollection<Recipient> { }
    public class Categories : GwCollection<Category> { }
    public class AddressBooks : GwCollection<AddressBook> { }
    public class AddressBookEntries : GwCollection<AddressBookEntry4> { }
    public class AddressBookEntries2 : AddressBookEntries { }
    public class GroupMembers : GwCollection<GroupMember> { }
    public class EMailAddresses : GwCollection<EmailAddress> { }
    public class IMAddresses : GwCollection<IMAddress> { }
    public class AccountRightsCollection : GwCollection<AccountRights> { }
    public class FolderRightsCollection : GwCollection<FolderRights> { }
    public class Rules : GwCollection<Rule> { }
    public class RuleActions : GwCollection<RuleAction> { }
    public class Signatures : GwCollection<Signature>
    {
        /// <summary>The signature marked default, else the first; null when there is none.</summary>
        public Signature GetDefault() => List.FirstOrDefault(x => x.Default) ?? List.FirstOrDefault();
    }
    public class TrashEntries : GwCollection<TrashEntry> { }

    /// <summary>The custom fields of an entry, found by name.</summary>
    public class Fields : GwCollection<Field2>
    {
        /// <summary>The field of that name; null when the entry has none.</summary>
        public Field2 Item(string name, FieldTypeConstants type) => List.FirstOrDefault(f => string.Equals(f.Name, name, System.StringComparison.OrdinalIgnoreCase));
    }
}
