/*
 * Holds optional fine-tuning switches for the Zimbra export and a validator for them. Most
 * settings are nullable bools, so null (unset) can be told apart from an explicit false. Each
 * setting has localization keys for its label and description, a SettingsSection that places it
 * under calendar, task, contact, email or other options, and a ConfigurationMap key. The validator
 * checks only UnavailableWait, the one numeric setting, and only when it has a value.
 */
using System.ComponentModel.DataAnnotations;
using FluentValidation;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Domain.Extensions;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Domain;

/// <summary>
/// Of the ten settings here, every one except UnavailableWait is a bool?, and the validator below
/// checks none of them.
/// </summary>
public class ZimbraSettingsExportAdvanced
{
    [Localization("Configuration.Export_Zimbra_IncomingAppointmentFolders_Name", "Configuration.Export_Zimbra_IncomingAppointmentFolders_Description")]
    [SettingsSection("CalendarOptions")]
    [ConfigurationMap("ZimbraIncomingAppointmentFolders")]
    public bool? IncomingAppointmentFolders { get; set; }

    [Localization("Configuration.Export_Zimbra_IncomingTaskFolders_Name", "Configuration.Export_Zimbra_IncomingTaskFolders_Description")]
    [SettingsSection("TaskOptions")]
    [ConfigurationMap("ZimbraIncomingTaskFolders")]
    public bool? IncomingTaskFolders { get; set; }

    [Localization("Configuration.Export_Zimbra_ExportAllGroupMembers_Name", "Configuration.Export_Zimbra_ExportAllGroupMembers_Description")]
    [SettingsSection("ContactOptions")]
    [ConfigurationMap("ZimbraExportAllGroupMembers")]
    public bool? ExportAllGroupMembers { get; set; }

    [Localization("Configuration.Export_Zimbra_IncomingContactFolders_Name", "Configuration.Export_Zimbra_IncomingContactFolders_Description")]
    [SettingsSection("ContactOptions")]
    [ConfigurationMap("ZimbraIncomingContactFolders")]
    public bool? IncomingContactFolders { get; set; }

    [Localization("Configuration.Export_Zimbra_IncomingMailFolders_Name", "Configuration.Export_Zimbra_IncomingMailFolders_Description")]
    [SettingsSection("EmailOptions")]
    [ConfigurationMap("ZimbraIncomingMailFolders")]
    public bool? IncomingMailFolders { get; set; }

    /// <summary>
    /// This setting's localization keys lack the "Export_" segment and end in "_Desc", unlike the
    /// other keys in this class.
    /// </summary>
    [Localization("Configuration.Zimbra_Allow_Duplicate_Messages_Name", "Configuration.Zimbra_Allow_Duplicate_Messages_Desc")]
    [SettingsSection("EmailOptions")]
    [ConfigurationMap("ZimbraAllowDuplicateMessages")]
    public bool? ZimbraAllowDuplicateMessages { get; set; }

    [Localization("Configuration.Export_Zimbra_Categories_Name", "Configuration.Export_Zimbra_Categories_Description")]
    [SettingsSection("EmailOptions")]
    [ConfigurationMap("ZimbraCategories")]
    public bool? Categories { get; set; }

    /// <summary>
    /// The lower bound of 0 allows zero and rejects negatives, for example -1. The upper bound is
    /// int.MaxValue, so no positive int is too large.
    /// </summary>
    [Localization("Configuration.Export_Zimbra_UnavailableWait_Name", "Configuration.Export_Zimbra_UnavailableWait_Description")]
    [Range(0, int.MaxValue)]
    [SettingsSection("OtherOptions")]
    [ConfigurationMap("ZimbraUnavailableWait")]
    public int? UnavailableWait { get; set; }

    [Localization("Configuration.Export_Zimbra_UseSoapDate_Name", "Configuration.Export_Zimbra_UseSoapDate_Description")]
    [SettingsSection("EmailOptions")]
    [ConfigurationMap("ZimbraUseSoapDate")]
    public bool? UseSoapDate { get; set; }

    /// <summary>
    /// Listed under "OtherOptions" together with UnavailableWait. All the other bool switches
    /// belong to a calendar, task, contact or email section.
    /// </summary>
    [Localization("Configuration.Export_Zimbra_Direct_Mailbox_Connection", "Configuration.Export_Zimbra_Direct_Mailbox_Connection_Description")]
    [SettingsSection("OtherOptions")]
    [ConfigurationMap("ZimbraDirectMailboxConnection")]
    public bool? ZimbraDirectMailboxConnection { get; set; }
}

public class ZimbraSettingsExportAdvancedValidator: AbstractValidator<ZimbraSettingsExportAdvanced>
{
    public ZimbraSettingsExportAdvancedValidator()
    {
        // The HasValue guard lets null through unchecked. A present value such as 0 or 30 passes,
        // and -5 fails the 0-to-int.MaxValue range.
        RuleFor(x => x.UnavailableWait).InclusiveBetweenRangeFromAttribute().When(x => x.UnavailableWait.HasValue);
    }
}
