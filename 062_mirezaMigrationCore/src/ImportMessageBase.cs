/*
 * Carries the same identifier-and-size pair as a plain import message record, and can be built
 * empty or with both values in one constructor call.
 */
namespace mireza.Migration.Core
{
    public class ImportMessageBase : IImportMessage
    {
        private long internalMessageSize;

        public long MessageSize
        {
            get { return internalMessageSize; }
            set { internalMessageSize = value; }
        }

        private string internalGuid;

        public string Guid
        {
            get { return internalGuid; }
            set { internalGuid = value; }
        }

        // ReSharper disable once UnusedMember.Global
        public ImportMessageBase()
        {
        }

        // ReSharper disable once UnusedMember.Global
        public ImportMessageBase(string guid, long size)
        {
            // The constructor goes through the property setters, so both values land in the same
            // backing fields the getters read; a null guid is stored as given.
            this.Guid = guid;
            this.MessageSize = size;
        }
    }
}
