// Stand-in for Chilkat (MessageSet, Mailboxes, EmailBundle): the results of IMAP SEARCH, LIST and
// multi-message FETCH, as the Imap stand-in fills them from the server's answers.
using System;
using System.Collections.Generic;

namespace Chilkat
{
    /// <summary>Message ids from a search: sequence numbers, or UIDs when HasUids is true.</summary>
    public class MessageSet : IDisposable
    {
        internal readonly List<uint> Ids = new List<uint>();

        internal bool HasUids { get; set; }

        public int Count => Ids.Count;

        public uint GetId(int index) => index >= 0 && index < Ids.Count ? Ids[index] : 0;

        public void Dispose()
        {
        }
    }

    /// <summary>Mailboxes from a LIST answer, names decoded from modified UTF-7.</summary>
    public class Mailboxes : IDisposable
    {
        internal readonly List<string> Names = new List<string>();
        internal readonly List<string[]> Flags = new List<string[]>();

        public int Count => Names.Count;

        public string GetName(int index) => index >= 0 && index < Names.Count ? Names[index] : null;

        /// <summary>False for a mailbox flagged \Noselect or \NonExistent.</summary>
        public bool IsSelectable(int index)
        {
            if (index < 0 || index >= Flags.Count) return false;
            foreach (var flag in Flags[index])
                if (flag.Equals("\\Noselect", StringComparison.OrdinalIgnoreCase) || flag.Equals("\\NonExistent", StringComparison.OrdinalIgnoreCase))
                    return false;
            return true;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>E-mails fetched together, in the order of the message set they were fetched for.</summary>
    public class EmailBundle : IDisposable
    {
        internal readonly List<Email> Emails = new List<Email>();

        public int MessageCount => Emails.Count;

        public Email GetEmail(int index) => index >= 0 && index < Emails.Count ? Emails[index] : null;

        public void Dispose()
        {
        }
    }
}
