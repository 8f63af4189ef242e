// Stand-in for Independentsoft Email (Independentsoft.Email.Mime.Message and Mailbox): a MIME
// message held as a MimeKit MimeMessage. The addresses are kept as Mailbox objects the callers
// may change in place; they are written into the headers whenever the message is saved.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using MimeKit;

[assembly: InternalsVisibleTo("Independentsoft.Msg")]
[assembly: InternalsVisibleTo("Independentsoft.Pst")]

namespace Independentsoft.Email.Mime
{
    public class Mailbox
    {
        public Mailbox()
        {
        }

        public Mailbox(string emailAddress, string name)
        {
            EmailAddress = emailAddress;
            Name = name;
        }

        public string EmailAddress { get; set; }

        public string Name { get; set; }

        internal static Mailbox From(MailboxAddress address) => new Mailbox(address.Address, address.Name);

        internal MailboxAddress ToMimeKit() => new MailboxAddress(Name ?? string.Empty, EmailAddress ?? string.Empty);
    }

    public class Message
    {
        private readonly MimeMessage _message;

        public Message()
            : this(new MimeMessage())
        {
        }

        internal Message(MimeMessage message)
        {
            _message = message;
            From = message.From.Mailboxes.Select(Mailbox.From).FirstOrDefault();
            To = message.To.Mailboxes.Select(Mailbox.From).ToList();
            Cc = message.Cc.Mailboxes.Select(Mailbox.From).ToList();
            Bcc = message.Bcc.Mailboxes.Select(Mailbox.From).ToList();
        }

        /// <summary>The Message-ID, without angle brackets; null when the message has none.</summary>
        public string MessageID
        {
            get => _message.MessageId;
            set => _message.MessageId = string.IsNullOrEmpty(value) ? null : value.Trim().TrimStart('<').TrimEnd('>');
        }

        public string Subject
        {
            get => _message.Subject;
            set => _message.Subject = value;
        }

        /// <summary>The Date header as a UTC time; DateTime.MinValue when the message has no date.</summary>
        public DateTime Date
        {
            get => _message.Headers.Contains(HeaderId.Date) ? _message.Date.UtcDateTime : DateTime.MinValue;
            set
            {
                if (value == DateTime.MinValue) _message.Headers.RemoveAll(HeaderId.Date);
                else _message.Date = new DateTimeOffset(value.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(value, DateTimeKind.Utc) : value);
            }
        }

        public Mailbox From { get; set; }

        public IList<Mailbox> To { get; }

        public IList<Mailbox> Cc { get; }

        public IList<Mailbox> Bcc { get; }

        /// <summary>Writes the message as MIME.</summary>
        public void Save(Stream stream)
        {
            SyncAddresses();
            _message.WriteTo(stream);
        }

        public byte[] GetBytes()
        {
            using (var ms = new MemoryStream())
            {
                Save(ms);
                return ms.ToArray();
            }
        }

        private void SyncAddresses()
        {
            Write(_message.From, From == null ? new List<Mailbox>() : new List<Mailbox> { From });
            Write(_message.To, To);
            Write(_message.Cc, Cc);
            Write(_message.Bcc, Bcc);
        }

        private static void Write(InternetAddressList target, IEnumerable<Mailbox> source)
        {
            target.Clear();
            foreach (var m in source.Where(m => m != null && !string.IsNullOrEmpty(m.EmailAddress))) target.Add(m.ToMimeKit());
        }
    }
}
