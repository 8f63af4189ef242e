/*
 * Sets up base exporter state for one document: the user, its import name as user id, the message
 * id, and the Document type.
 */
using Newtonsoft.Json;
using NLog;

namespace mireza.Migration.Core
{
    internal sealed class FolderDocumentImporter : ItemExporterBase
    {
        public FolderDocumentImporter(Configuration configuration, UserConfiguration user, string messageId) : base(configuration)
        {
            _user = user;
            _userId = user.ImportName;

            _messageId = messageId;
            _messageType = MessageType.Document;
        }
    }
}
