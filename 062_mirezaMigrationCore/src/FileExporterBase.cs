/*
 * Exporter base for one document: it stores the user, the user's import name as the user id, the
 * given message id, and the Document message type.
 */
namespace mireza.Migration.Core
{
    public class FileExporterBase : ItemExporterBase
    {
        public FileExporterBase(Configuration configuration, UserConfiguration user, string id) : base(configuration)
        {
            _user = user;
            _userId = user.ImportName;
            _messageId = id;
            _messageType = MessageType.Document;
        }
    }
}
