namespace mireza.Migration.Core
{
    /// <summary>
    /// The export record of one mail item of a user: checks and completes the message's required
    /// fields, prepares it for saving, and saves it through ItemExporterBase (which also tells
    /// whether the item was processed before).
    /// </summary>
    public sealed class ItemExportRecord : ItemExporterBase
    {
        public ItemExportRecord(Configuration configuration, UserConfiguration user, string itemId, MessageType messageType)
            : base(configuration)
        {
            _user = user ?? throw new ArgumentNullException(nameof(user));
            _userId = user.ImportName;
            _messageId = itemId;
            _messageType = messageType;
        }

        /// <summary>
        /// Takes the message for this record. False when its required fields cannot be completed;
        /// then nothing is to be saved.
        /// </summary>
        public bool WriteItem(IInternalMailMessage message, IUserStatistics statistics, int retryCount)
        {
            _emailMessage = message ?? throw new ArgumentNullException(nameof(message));
            if (!CheckRequiredFields(_emailMessage, _configuration.ImportDomain, false))
            {
                return false;
            }

            PostProcessMessage(statistics, _user);
            return true;
        }
    }
}
