using mireza.Common;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Turns the ids listed for a partial migration into the form the cloud storage keeps them
    /// in: mail objects are stored under the SHA1 of the message id (see
    /// CloudStorageMailImporter.DoesMessageAlreadyExist).
    /// </summary>
    public static class PartialMigrationIdConvertor
    {
        public static string MailIDToChecksum(string mailId)
        {
            return StringUtil.SHA1(mailId);
        }
    }
}
