/*
 * Subclass of InternalDocumentRecord with no added members; the single-server lookups pass this
 * type, with different flags, to DbAccessFactory.Create.
 */
using mireza.Common;

namespace mireza.Migration.Core
{
    public class InternalDocumentRecordPersistent : InternalDocumentRecord
    {

        #region Constructors

        public InternalDocumentRecordPersistent() : base()
        {
        }

        public InternalDocumentRecordPersistent(Configuration config, string userId) : base(config, userId)
        { }
        #endregion Constructors

    }
}
