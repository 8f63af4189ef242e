/*
 * Holds optional advanced settings for the Dummy platform as nullable properties grouped into
 * email, task, contact, appointment and document sections. Each property carries a pair of
 * localization keys (a name and a description), a settings section name and a configuration map
 * key, and each integer property also carries a DataAnnotations Range bound. The class has no
 * behaviour of its own: the attributes are metadata that other code reads and acts on. A null
 * value means the setting was not supplied, and the standard RangeAttribute treats null as valid,
 * so only values that are actually set are range-checked.
 */
using System.ComponentModel.DataAnnotations;
using mireza.Common;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Domain;

/// <summary>
/// Configurations specific to Dummy platform.
/// </summary>
public class DummyPlatformAdvanced
{
    /// <summary>
    /// Every ConfigurationMap key in this class repeats its property name exactly, and every
    /// localization key follows the pattern Configuration.DummyPlatform_&lt;property&gt;_Name or
    /// _Desc, so renaming a property means updating both strings by hand to keep them consistent.
    /// </summary>
    [LocalizationAttribute("Configuration.DummyPlatform_DummyEmailMinItems_Name",
        "Configuration.DummyPlatform_DummyEmailMinItems_Desc")]
    [Range(0, 2147483647)]
    [SettingsSection("EmailOptions")]
    [ConfigurationMap("DummyEmailMinItems")]
    public int? DummyEmailMinItems { get; set; }

    /// <summary>
    /// Each Range bound applies only to its own property, and nothing in this class compares a Min
    /// value with its Max. For example, a minimum of 10 with a maximum of 5 passes validation here.
    /// </summary>
    [LocalizationAttribute("Configuration.DummyPlatform_DummyEmailMaxItems_Name",
        "Configuration.DummyPlatform_DummyEmailMaxItems_Desc")]
    [Range(0, 2147483647)]
    [SettingsSection("EmailOptions")]
    [ConfigurationMap("DummyEmailMaxItems")]
    public int? DummyEmailMaxItems { get; set; }


    /// <summary>
    /// Boolean switches have no Range attribute. Null leaves the setting unset, which is a separate
    /// state from an explicit false.
    /// </summary>
    [LocalizationAttribute("Configuration.DummyPlatform_DummyEmailGenerateFolders_Name",
        "Configuration.DummyPlatform_DummyEmailGenerateFolders_Desc")]
    [SettingsSection("EmailOptions")]
    [ConfigurationMap("DummyEmailGenerateFolders")]
    public bool? DummyEmailGenerateFolders { get; set; }

    /// <summary>
    /// The upper bound 2147483647 equals int.MaxValue, so for integer settings like this one the
    /// Range check in practice only rejects negative numbers. For example, -1 fails validation,
    /// while 0 and any positive int pass.
    /// </summary>
    [LocalizationAttribute("Configuration.DummyPlatform_DummyEmailMinFolderWidth_Name",
        "Configuration.DummyPlatform_DummyEmailMinFolderWidth_Desc")]
    [Range(0, 2147483647)]
    [SettingsSection("EmailOptions")]
    [ConfigurationMap("DummyEmailMinFolderWidth")]
    public int? DummyEmailMinFolderWidth { get; set; }

    /// <summary>
    /// Shares the EmailOptions section with the other email settings, so changing the section
    /// string here moves only this property to a different group.
    /// </summary>
    [LocalizationAttribute("Configuration.DummyPlatform_DummyEmailMaxFolderWidth_Name",
        "Configuration.DummyPlatform_DummyEmailMaxFolderWidth_Desc")]
    [Range(0, 2147483647)]
    [SettingsSection("EmailOptions")]
    [ConfigurationMap("DummyEmailMaxFolderWidth")]
    public int? DummyEmailMaxFolderWidth { get; set; }

    /// <summary>
    /// As with the width pair, the minimum and maximum depth are two independent nullable values,
    /// and both can be left null.
    /// </summary>
    [LocalizationAttribute("Configuration.DummyPlatform_DummyEmailMinFolderDepth_Name",
        "Configuration.DummyPlatform_DummyEmailMinFolderDepth_Desc")]
    [Range(0, 2147483647)]
    [SettingsSection("EmailOptions")]
    [ConfigurationMap("DummyEmailMinFolderDepth")]
    public int? DummyEmailMinFolderDepth { get; set; }

    [LocalizationAttribute("Configuration.DummyPlatform_DummyEmailMaxFolderDepth_Name",
        "Configuration.DummyPlatform_DummyEmailMaxFolderDepth_Desc")]
    [Range(0, 2147483647)]
    [SettingsSection("EmailOptions")]
    [ConfigurationMap("DummyEmailMaxFolderDepth")]
    public int? DummyEmailMaxFolderDepth { get; set; }

    /// <summary>
    /// This is one of only two properties bounded to the range 0 through 100, which suits a
    /// percentage. For example, 150 fails validation, while 100 and 0 pass.
    /// </summary>
    [LocalizationAttribute("Configuration.DummyPlatform_DummyEmailMaxAttachmentsPercents_Name",
        "Configuration.DummyPlatform_DummyEmailMaxAttachmentsPercents_Desc")]
    [Range(0, 100)]
    [SettingsSection("EmailOptions")]
    [ConfigurationMap("DummyEmailMaxAttachmentsPercents")]
    public int? DummyEmailMaxAttachmentsPercents { get; set; }

    /// <summary>
    /// The bound is in the same int range as the item counts, and the unit of the size is not
    /// defined in this class.
    /// </summary>
    [LocalizationAttribute("Configuration.DummyPlatform_DummyEmailMaxAttachmentSize_Name",
        "Configuration.DummyPlatform_DummyEmailMaxAttachmentSize_Desc")]
    [Range(0, 2147483647)]
    [SettingsSection("EmailOptions")]
    [ConfigurationMap("DummyEmailMaxAttachmentSize")]
    public int? DummyEmailMaxAttachmentSize { get; set; }

    /// <summary>
    /// Begins the TaskOptions section, which holds only a minimum and a maximum count.
    /// </summary>
    [LocalizationAttribute("Configuration.DummyPlatform_DummyTasksMinItems_Name",
        "Configuration.DummyPlatform_DummyTasksMinItems_Desc")]
    [Range(0, 2147483647)]
    [SettingsSection("TaskOptions")]
    [ConfigurationMap("DummyTasksMinItems")]
    public int? DummyTasksMinItems { get; set; }

    [LocalizationAttribute("Configuration.DummyPlatform_DummyTasksMaxItems_Name",
        "Configuration.DummyPlatform_DummyTasksMaxItems_Desc")]
    [Range(0, 2147483647)]
    [SettingsSection("TaskOptions")]
    [ConfigurationMap("DummyTasksMaxItems")]
    public int? DummyTasksMaxItems { get; set; }

    /// <summary>
    /// Begins the ContactOptions section, which holds the same minimum and maximum pattern as
    /// tasks.
    /// </summary>
    [LocalizationAttribute("Configuration.DummyPlatform_DummyContactsMinItems_Name",
        "Configuration.DummyPlatform_DummyContactsMinItems_Desc")]
    [Range(0, 2147483647)]
    [SettingsSection("ContactOptions")]
    [ConfigurationMap("DummyContactsMinItems")]
    public int? DummyContactsMinItems { get; set; }

    [LocalizationAttribute("Configuration.DummyPlatform_DummyContactsMaxItems_Name",
        "Configuration.DummyPlatform_DummyContactsMaxItems_Desc")]
    [Range(0, 2147483647)]
    [SettingsSection("ContactOptions")]
    [ConfigurationMap("DummyContactsMaxItems")]
    public int? DummyContactsMaxItems { get; set; }

    /// <summary>
    /// Begins the AppointmentOptions section. Its percentage setting below uses the 0 to 100 bound
    /// rather than the full int range.
    /// </summary>
    [LocalizationAttribute("Configuration.DummyPlatform_DummyAppointmentsMinItems_Name",
        "Configuration.DummyPlatform_DummyAppointmentsMinItems_Desc")]
    [Range(0, 2147483647)]
    [SettingsSection("AppointmentOptions")]
    [ConfigurationMap("DummyAppointmentsMinItems")]
    public int? DummyAppointmentsMinItems { get; set; }

    [LocalizationAttribute("Configuration.DummyPlatform_DummyAppointmentsMaxItems_Name",
        "Configuration.DummyPlatform_DummyAppointmentsMaxItems_Desc")]
    [Range(0, 2147483647)]
    [SettingsSection("AppointmentOptions")]
    [ConfigurationMap("DummyAppointmentsMaxItems")]
    public int? DummyAppointmentsMaxItems { get; set; }

    /// <summary>
    /// Validation for this setting behaves like the email attachment percentage: 101 is rejected,
    /// and null is accepted.
    /// </summary>
    [LocalizationAttribute("Configuration.DummyPlatform_DummyAppointmentsMaxAttachmentsPercents_Name",
        "Configuration.DummyPlatform_DummyAppointmentsMaxAttachmentsPercents_Desc")]
    [Range(0, 100)]
    [SettingsSection("AppointmentOptions")]
    [ConfigurationMap("DummyAppointmentsMaxAttachmentsPercents")]
    public int? DummyAppointmentsMaxAttachmentsPercents { get; set; }

    /// <summary>
    /// Begins the DocumentOptions section, which groups document counts, size limits, folder
    /// settings and ACL users.
    /// </summary>
    [LocalizationAttribute("Configuration.DummyPlatform_DummyDocumentsMinItems_Name",
        "Configuration.DummyPlatform_DummyDocumentsMinItems_Desc")]
    [Range(0, 2147483647)]
    [SettingsSection("DocumentOptions")]
    [ConfigurationMap("DummyDocumentsMinItems")]
    public int? DummyDocumentsMinItems { get; set; }

    [LocalizationAttribute("Configuration.DummyPlatform_DummyDocumentsMaxItems_Name",
        "Configuration.DummyPlatform_DummyDocumentsMaxItems_Desc")]
    [Range(0, 2147483647)]
    [SettingsSection("DocumentOptions")]
    [ConfigurationMap("DummyDocumentsMaxItems")]
    public int? DummyDocumentsMaxItems { get; set; }

    [LocalizationAttribute("Configuration.DummyPlatform_DummyDocumentsMaxSize_Name",
        "Configuration.DummyPlatform_DummyDocumentsMaxSize_Desc")]
    [Range(0, 2147483647)]
    [SettingsSection("DocumentOptions")]
    [ConfigurationMap("DummyDocumentsMaxSize")]
    public int? DummyDocumentsMaxSize { get; set; }

    /// <summary>
    /// Folder count limits for documents are kept separate from the document item counts above,
    /// under distinct map keys.
    /// </summary>
    [LocalizationAttribute("Configuration.DummyPlatform_DummyDocumentsFoldersMinItems_Name",
        "Configuration.DummyPlatform_DummyDocumentsFoldersMinItems_Desc")]
    [Range(0, 2147483647)]
    [SettingsSection("DocumentOptions")]
    [ConfigurationMap("DummyDocumentsFoldersMinItems")]
    public int? DummyDocumentsFoldersMinItems { get; set; }

    [LocalizationAttribute("Configuration.DummyPlatform_DummyDocumentsFoldersMaxItems_Name",
        "Configuration.DummyPlatform_DummyDocumentsFoldersMaxItems_Desc")]
    [Range(0, 2147483647)]
    [SettingsSection("DocumentOptions")]
    [ConfigurationMap("DummyDocumentsFoldersMaxItems")]
    public int? DummyDocumentsFoldersMaxItems { get; set; }

    /// <summary>
    /// Boolean switch for document folders. Like the email switch, it has no Range, and null means
    /// unset.
    /// </summary>
    [LocalizationAttribute("Configuration.DummyPlatform_DummyDocumentsGenerateFolders_Name",
        "Configuration.DummyPlatform_DummyDocumentsGenerateFolders_Desc")]
    [SettingsSection("DocumentOptions")]
    [ConfigurationMap("DummyDocumentsGenerateFolders")]
    public bool? DummyDocumentsGenerateFolders { get; set; }

    /// <summary>
    /// Document folder width has only a maximum in this class, bounded like the other integer
    /// settings.
    /// </summary>
    [LocalizationAttribute("Configuration.DummyPlatform_DummyDocumentsFoldersMaxFolderWidth_Name",
        "Configuration.DummyPlatform_DummyDocumentsFoldersMaxFolderWidth_Desc")]
    [Range(0, 2147483647)]
    [SettingsSection("DocumentOptions")]
    [ConfigurationMap("DummyDocumentsFoldersMaxFolderWidth")]
    public int? DummyDocumentsFoldersMaxFolderWidth { get; set; }

    [LocalizationAttribute("Configuration.DummyPlatform_DummyDocumentsFoldersMaxFolderDepth_Name",
        "Configuration.DummyPlatform_DummyDocumentsFoldersMaxFolderDepth_Desc")]
    [Range(0, 2147483647)]
    [SettingsSection("DocumentOptions")]
    [ConfigurationMap("DummyDocumentsFoldersMaxFolderDepth")]
    public int? DummyDocumentsFoldersMaxFolderDepth { get; set; }

    /// <summary>
    /// This is the only collection-valued setting, and it has no Range attribute. Null means not
    /// supplied, which is different from an empty list. The list carries NameValueStringPair
    /// entries whose contents are not defined here.
    /// </summary>
    [LocalizationAttribute("Configuration.DummyPlatform_DummyDocumentsAclUsers_Name",
        "Configuration.DummyPlatform_DummyDocumentsAclUsers_Desc")]
    [SettingsSection("DocumentOptions")]
    [ConfigurationMap("DummyDocumentsAclUsers")]
    public List<NameValueStringPair>? DummyDocumentsAclUsers { get; set; }
}
