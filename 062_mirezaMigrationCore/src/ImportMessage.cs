/*
 * Holds an imported message's identifier and its size as a long, in two plain get/set properties
 * over private fields; unset values stay null and zero.
 */
namespace mireza.Migration.Core
{
    public class ImportMessage : IImportMessage
    {
        private string internalGuid;

        public string Guid
        {
            get { return internalGuid; }
            set { internalGuid = value; }
        }

        private long internalMessageSize;

        public long MessageSize
        {
            get { return internalMessageSize; }
            set { internalMessageSize = value; }
        }
    }
}
