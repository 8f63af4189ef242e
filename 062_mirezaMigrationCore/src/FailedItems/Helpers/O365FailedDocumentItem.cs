/*
 * Plain data holder identifying a failed document by library id, the document's Guid, its list
 * item id and the library's creation time. Each property just reads or writes its field.
 */
using System;

namespace mireza.Migration.Core.FailedItems.Helpers
{
    public class O365FailedDocumentItem
    {
        #region Constructors

        public O365FailedDocumentItem()
        {}
        #endregion Constructors

        #region Fields

        private string libraryId;
        private Guid documentUniqueId;
        private int documentListItemId;
        /// <summary>
        /// Nullable, unlike the Guid and int, which default to Guid.Empty and 0.
        /// </summary>
        private DateTime? libraryCreated;

        #endregion Fields

        #region Properties

        public string LibraryId { get => libraryId; set => libraryId = value; }
        public Guid DocumentUniqueId { get => documentUniqueId; set => documentUniqueId = value; }
        public int DocumentListItemId { get => documentListItemId; set => documentListItemId = value; }
        public DateTime? LibraryCreated { get => libraryCreated; set => libraryCreated = value; }

        #endregion Properties
    }
}
