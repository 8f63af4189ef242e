/*
 * Holds a DestinationId on an InternalBase record created with an empty user id. Save adds nothing
 * to the base behaviour and returns its result.
 */
using mireza.Common;

namespace mireza.Migration.Core
{
    public class InternalDriveFileMapping : InternalBase
    {

        public InternalDriveFileMapping(Configuration configuration) : base(configuration, string.Empty)
        {

        }

        string destinationId;

        public string DestinationId
        {
            get { return destinationId; }
            set { destinationId = value; }
        }

        public override bool Save()
        {
            return base.Save();
        }
    }
}
