/*
 * Holds settings for generating dummy emails, tasks, contacts, appointments and documents: item
 * counts, folder widths and depths, attachment percentages, sizes, two on/off switches and one
 * list of name/value pairs. Every property is a plain auto-property, so its only rules are its
 * declared attributes. None of them carries LocalizedRequired or SettingsSection. Numeric bounds
 * are declared one property at a time, so nothing in this class keeps a minimum at or below the
 * maximum next to it. Except for the two percentage settings, every integer uses the same 0 to
 * int.MaxValue range.
 */
using mireza.Common;
using PoweredBy.Localization.Attributes;
using System.Collections.Generic;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class DummyPlatformAdvancedModel 
    {
        #region Public Propeties

        /// <summary>
        /// A negative count such as -1 lies outside the declared range, while 0 lies inside it.
        /// </summary>
        [Localization("Configuration.DummyPlatform_DummyEmailMinItems_Name", "Configuration.DummyPlatform_DummyEmailMinItems_Desc")]
        [LocalizedRange(0, int.MaxValue)]
        [IntegerOnly]
        public int DummyEmailMinItems { get; set; }

        /// <summary>
        /// Stored separately from DummyEmailMinItems, so each value is checked only against its own
        /// range.
        /// </summary>
        [Localization("Configuration.DummyPlatform_DummyEmailMaxItems_Name", "Configuration.DummyPlatform_DummyEmailMaxItems_Desc")]
        [LocalizedRange(0, int.MaxValue)]
        [IntegerOnly]
        public int DummyEmailMaxItems { get; set; }

        /// <summary>
        /// An on/off switch stored as a bool, which is false when never set.
        /// </summary>
        [Localization("Configuration.DummyPlatform_DummyEmailGenerateFolders_Name", "Configuration.DummyPlatform_DummyEmailGenerateFolders_Desc")]
        [LocalizedRange(0, int.MaxValue)]
        [IntegerOnly]
        public bool DummyEmailGenerateFolders { get; set; }

        /// <summary>
        /// Declared with the same open upper range as the counts above.
        /// </summary>
        [Localization("Configuration.DummyPlatform_DummyEmailMinFolderWidth_Name", "Configuration.DummyPlatform_DummyEmailMinFolderWidth_Desc")]
        [LocalizedRange(0, int.MaxValue)]
        [IntegerOnly]
        public int DummyEmailMinFolderWidth { get; set; }

        /// <summary>
        /// Has no link in this class to DummyEmailMinFolderWidth beyond the shared range.
        /// </summary>
        [Localization("Configuration.DummyPlatform_DummyEmailMaxFolderWidth_Name", "Configuration.DummyPlatform_DummyEmailMaxFolderWidth_Desc")]
        [LocalizedRange(0, int.MaxValue)]
        [IntegerOnly]
        public int DummyEmailMaxFolderWidth { get; set; }

        /// <summary>
        /// Has the same 0 to int.MaxValue range as the width settings.
        /// </summary>
        [Localization("Configuration.DummyPlatform_DummyEmailMinFolderDepth_Name", "Configuration.DummyPlatform_DummyEmailMinFolderDepth_Desc")]
        [LocalizedRange(0, int.MaxValue)]
        [IntegerOnly]
        public int DummyEmailMinFolderDepth { get; set; }

        /// <summary>
        /// Stored separately from DummyEmailMinFolderDepth. No ordering between the two is enforced
        /// here.
        /// </summary>
        [Localization("Configuration.DummyPlatform_DummyEmailMaxFolderDepth_Name", "Configuration.DummyPlatform_DummyEmailMaxFolderDepth_Desc")]
        [LocalizedRange(0, int.MaxValue)]
        [IntegerOnly]
        public int DummyEmailMaxFolderDepth { get; set; }

        /// <summary>
        /// Unlike the counts, this value is capped at 100. So 50 lies inside the range and 150 lies
        /// outside it.
        /// </summary>
        [Localization("Configuration.DummyPlatform_DummyEmailMaxAttachmentsPercents_Name", "Configuration.DummyPlatform_DummyEmailMaxAttachmentsPercents_Desc")]
        [LocalizedRange(0, 100)]
        [IntegerOnly]
        public int DummyEmailMaxAttachmentsPercents { get; set; }

        /// <summary>
        /// A size limit with no unit stated in this class. Zero is within the declared range.
        /// </summary>
        [Localization("Configuration.DummyPlatform_DummyEmailMaxAttachmentSize_Name", "Configuration.DummyPlatform_DummyEmailMaxAttachmentSize_Desc")]
        [LocalizedRange(0, int.MaxValue)]
        [IntegerOnly]
        public int DummyEmailMaxAttachmentSize { get; set; }

        //dummy office tasks advanced settings

        [Localization("Configuration.DummyPlatform_DummyTasksMinItems_Name", "Configuration.DummyPlatform_DummyTasksMinItems_Desc")]
        [LocalizedRange(0, int.MaxValue)]
        [IntegerOnly]
        public int DummyTasksMinItems { get; set; }

        /// <summary>
        /// Uses the same open range as DummyTasksMinItems and has no cross-check with it.
        /// </summary>
        [Localization("Configuration.DummyPlatform_DummyTasksMaxItems_Name", "Configuration.DummyPlatform_DummyTasksMaxItems_Desc")]
        [LocalizedRange(0, int.MaxValue)]
        [IntegerOnly]
        public int DummyTasksMaxItems { get; set; }

        //dummy office contacts advanced settings

        [Localization("Configuration.DummyPlatform_DummyContactsMinItems_Name", "Configuration.DummyPlatform_DummyContactsMinItems_Desc")]
        [LocalizedRange(0, int.MaxValue)]
        [IntegerOnly]
        public int DummyContactsMinItems { get; set; }

        /// <summary>
        /// Stored separately from DummyContactsMinItems under the same 0 to int.MaxValue range.
        /// </summary>
        [Localization("Configuration.DummyPlatform_DummyContactsMaxItems_Name", "Configuration.DummyPlatform_DummyContactsMaxItems_Desc")]
        [LocalizedRange(0, int.MaxValue)]
        [IntegerOnly]
        public int DummyContactsMaxItems { get; set; }

        //dummy office appointments advanced settings

        [Localization("Configuration.DummyPlatform_DummyAppointmentsMinItems_Name", "Configuration.DummyPlatform_DummyAppointmentsMinItems_Desc")]
        [LocalizedRange(0, int.MaxValue)]
        [IntegerOnly]
        public int DummyAppointmentsMinItems { get; set; }

        /// <summary>
        /// Stored separately from DummyAppointmentsMinItems under the same range.
        /// </summary>
        [Localization("Configuration.DummyPlatform_DummyAppointmentsMaxItems_Name", "Configuration.DummyPlatform_DummyAppointmentsMaxItems_Desc")]
        [LocalizedRange(0, int.MaxValue)]
        [IntegerOnly]
        public int DummyAppointmentsMaxItems { get; set; }

        /// <summary>
        /// Bounded like DummyEmailMaxAttachmentsPercents. These are the only two properties here
        /// with a ceiling below int.MaxValue.
        /// </summary>
        [Localization("Configuration.DummyPlatform_DummyAppointmentsMaxAttachmentsPercents_Name", "Configuration.DummyPlatform_DummyAppointmentsMaxAttachmentsPercents_Desc")]
        [LocalizedRange(0, 100)]
        [IntegerOnly]
        public int DummyAppointmentsMaxAttachmentsPercents { get; set; }//0--100 

        //dummy office documents advanced settings

        [Localization("Configuration.DummyPlatform_DummyDocumentsMinItems_Name", "Configuration.DummyPlatform_DummyDocumentsMinItems_Desc")]
        [LocalizedRange(0, int.MaxValue)]
        [IntegerOnly]
        public int DummyDocumentsMinItems { get; set; }

        /// <summary>
        /// Uses the same open range as DummyDocumentsMinItems, with no link between the two.
        /// </summary>
        [Localization("Configuration.DummyPlatform_DummyDocumentsMaxItems_Name", "Configuration.DummyPlatform_DummyDocumentsMaxItems_Desc")]
        [LocalizedRange(0, int.MaxValue)]
        [IntegerOnly]
        public int DummyDocumentsMaxItems { get; set; }

        /// <summary>
        /// A size limit with no unit stated here, declared from 0 upward.
        /// </summary>
        [Localization("Configuration.DummyPlatform_DummyDocumentsMaxSize_Name", "Configuration.DummyPlatform_DummyDocumentsMaxSize_Desc")]
        [LocalizedRange(0, int.MaxValue)]
        [IntegerOnly]
        public int DummyDocumentsMaxSize { get; set; }

        /// <summary>
        /// Folder counts for documents use the same open range as the item counts.
        /// </summary>
        [Localization("Configuration.DummyPlatform_DummyDocumentsFoldersMinItems_Name", "Configuration.DummyPlatform_DummyDocumentsFoldersMinItems_Desc")]
        [LocalizedRange(0, int.MaxValue)]
        [IntegerOnly]
        public int DummyDocumentsFoldersMinItems { get; set; }

        /// <summary>
        /// Stored separately from DummyDocumentsFoldersMinItems.
        /// </summary>
        [Localization("Configuration.DummyPlatform_DummyDocumentsFoldersMaxItems_Name", "Configuration.DummyPlatform_DummyDocumentsFoldersMaxItems_Desc")]
        [LocalizedRange(0, int.MaxValue)]
        [IntegerOnly]
        public int DummyDocumentsFoldersMaxItems { get; set; }

        /// <summary>
        /// The second on/off switch in this class. It is a bool and defaults to false.
        /// </summary>
        [Localization("Configuration.DummyPlatform_DummyDocumentsGenerateFolders_Name", "Configuration.DummyPlatform_DummyDocumentsGenerateFolders_Desc")]
        [LocalizedRange(0, int.MaxValue)]
        [IntegerOnly]
        public bool DummyDocumentsGenerateFolders { get; set; }

        /// <summary>
        /// Only a maximum width is declared for documents, with no matching minimum property.
        /// </summary>
        [Localization("Configuration.DummyPlatform_DummyDocumentsFoldersMaxFolderWidth_Name", "Configuration.DummyPlatform_DummyDocumentsFoldersMaxFolderWidth_Desc")]
        [LocalizedRange(0, int.MaxValue)]
        [IntegerOnly]
        public int DummyDocumentsFoldersMaxFolderWidth { get; set; }

        /// <summary>
        /// Only a maximum depth is declared for documents, with no matching minimum property.
        /// </summary>
        [Localization("Configuration.DummyPlatform_DummyDocumentsFoldersMaxFolderDepth_Name", "Configuration.DummyPlatform_DummyDocumentsFoldersMaxFolderDepth_Desc")]
        [LocalizedRange(0, int.MaxValue)]
        [IntegerOnly]
        public int DummyDocumentsFoldersMaxFolderDepth { get; set; }

        /// <summary>
        /// Starts as an empty list rather than null, so Count or Add works right after
        /// construction. Assigning null replaces it, and no range or integer attributes apply.
        /// </summary>
        [Localization("Configuration.DummyPlatform_DummyDocumentsAclUsers_Name", "Configuration.DummyPlatform_DummyDocumentsAclUsers_Desc")]
        public List<NameValueStringPair> DummyDocumentsAclUsers { get; set; } = new List<NameValueStringPair>();
        #endregion
    }
}
