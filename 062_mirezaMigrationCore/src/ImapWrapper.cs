/*
 * Subclasses Chilkat.Imap and redeclares the calls the exporters use as public methods that
 * forward straight to the base class, so their results and failures are exactly those of the
 * library. The two extra helpers read from collection objects rather than the connection.
 * GetMailboxName returns a name from a Mailboxes list. GetUid returns the id stored at an index of
 * a MessageSet, which is a sequence number or a UID depending on how the set was searched.
 */
using Chilkat;

namespace mireza.Migration.Core
{
    public class ImapWrapper : Chilkat.Imap
    {
        public bool UnlockComponent(string unlockCode)
        {
            return base.UnlockComponent(unlockCode);
        }

        public bool IsLoggedIn()
        {
            return base.IsLoggedIn();
        }

        public bool IsConnected()
        {
            return base.IsConnected();
        }

        public bool Connect(string address)
        {
            return base.Connect(address);
        }

        public bool Login(string name, string password)
        {
            return base.Login(name, password);
        }

        public Mailboxes ListMailboxes(string reference, string wildcardedMailbox)
        {
            return base.ListMailboxes(reference, wildcardedMailbox);
        }

        public string GetMailboxName(Mailboxes mailboxes, int index)
        {
            return mailboxes.GetName(index);
        }

        public bool SelectMailbox(string folderName)
        {
            return base.SelectMailbox(folderName);
        }

        public Email FetchSingle(uint imapUid, bool val)
        {
            return base.FetchSingle(imapUid, val);
        }

        public Email FetchSingleHeader(uint imapUid, bool val)
        {
            return base.FetchSingleHeader(imapUid, val);
        }

        public EmailBundle FetchBundle(MessageSet downloadSet)
        {
            return base.FetchBundle(downloadSet);
        }

        public MessageSet Search(string filter, bool uids)
        {
            return base.Search(filter, uids);
        }

        public uint GetUid(MessageSet set, int index)
        {
            return set.GetId(index);
        }
    }
}
