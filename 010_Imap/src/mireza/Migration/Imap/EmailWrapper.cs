/*
 * Pairs the identifier returned by a mailbox search with its fetched Chilkat email; both are fixed
 * at construction.
 */
using Chilkat;

namespace mireza.Migration.Imap
{
    public class EmailWrapper
    {
        readonly uint _id;
        readonly Email _email;

        public EmailWrapper(uint id, Email email)
        {
            _id = id;
            _email = email;
        }
        
        public uint Id => _id;
        public Email Email => _email;
    }
}
