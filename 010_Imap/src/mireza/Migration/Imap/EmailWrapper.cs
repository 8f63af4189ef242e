using Chilkat;

namespace mireza.Migration.Imap
{
    /// <summary>
    /// Pairs a fetched email with the sequence id the folder search returned for it.
    /// </summary>
    public class EmailWrapper
    {
        readonly int _id;
        readonly Email _email;

        public EmailWrapper(int id, Email email)
        {
            _id = id;
            _email = email;
        }
        
        public int Id => _id;
        public Email Email => _email;
    }
}
