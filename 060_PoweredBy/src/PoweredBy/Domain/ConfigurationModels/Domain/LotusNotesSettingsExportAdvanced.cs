/*
 * Holds the advanced Lotus Notes export options as plain auto-properties, each tagged with a
 * ConfigurationMap key string. The class has no logic or validation; it only stores values and
 * hands them back. Until they are set, strings, lists and enum-typed references follow the
 * language defaults, so strings and lists are null and bools are false, and anyone reading these
 * options must allow for null.
 */
namespace PoweredBy.Domain.ConfigurationModels.Domain
{
    using System.Collections.Generic;
    using mireza.Common;
    using mireza.Migration.Core;
    using PoweredBy.Localization.Attributes;
    using PoweredBy.Domain.Attributes;
    using PoweredBy.Domain.ZenroVoApi.Attributes;

    public class LotusNotesSettingsExportAdvanced
    {
        [ConfigurationMap("NotesResourceDatabase")]
        public string ResourceDatabase { get; set; }

        /// <summary>
        /// There is no initializer, so this stays null rather than an empty list until it is
        /// assigned; the same holds for every list property below.
        /// </summary>
        [ConfigurationMap("NotesResourceViews")]
        public List<string> ResourceViews { get; set; }

        [ConfigurationMap("NotesUserDatabase")]
        public string UserDatabase { get; set; }

        [ConfigurationMap("NotesUserView")]
        public string UserView { get; set; }

        /// <summary>
        /// The key ends in Field while the property ends in Attribute, so searching by either name
        /// alone will not find the other.
        /// </summary>
        [ConfigurationMap("NotesImportNameField")]
        public string ImportNameAttribute { get; set; }

        /// <summary>
        /// This property is typed as ArchiveMigration but named AccountProcessing; only the key
        /// keeps the archive wording.
        /// </summary>
        [ConfigurationMap("NotesArchiveMigration")]
        public ArchiveMigration AccountProcessing { get; set; }

        [ConfigurationMap("NotesNameResolutionAppointments")]
        public NotesNameResolution AppointmentNameResolution { get; set; }

        [ConfigurationMap("NotesResourceCalendarView")]
        public string ResourceAppointmentsViewName { get; set; }

        /// <summary>
        /// The key talks about resource appointments without configuration, not about unresolvable
        /// owners; both names refer to this one flag, which defaults to false.
        /// </summary>
        [ConfigurationMap("NotesIgnoreResourceAppointmentsWithoutConfig")]
        public bool IgnoreUnresolvableAppointmentOwners { get; set; }

        [ConfigurationMap("NotesAddressBookMigration")]
        public AddressBookMigration AddressBookProcessing { get; set; }

        [ConfigurationMap("NotesNameResolutionContacts")]
        public NotesNameResolution ContactNameResolution { get; set; }

        [ConfigurationMap("NotesExportAllGroupMembers")]
        public bool MigrateAllGroupMembers { get; set; }

        [ConfigurationMap("NotesPeopleView")]
        public string PeopleViewName { get; set; }

        [ConfigurationMap("NotesGroupsView")]
        public string GroupsViewName { get; set; }

        [ConfigurationMap("NotesMailFormTypes")]
        public List<string> MailFormTypes { get; set; }

        [ConfigurationMap("NotesAppointmentFormTypes")]
        public List<string> AppointmentFormTypes { get; set; }

        [ConfigurationMap("NotesGroupFormTypes")]
        public List<string> GroupFormTypes { get; set; }

        [ConfigurationMap("NotesContactFormTypes")]
        public List<string> ContactFormTypes { get; set; }

        [ConfigurationMap("NotesResourceFormTypes")]
        public List<string> ResourceAppointmentFormTypes { get; set; }

        [ConfigurationMap("NotesNameResolutionEmail")]
        public NotesNameResolution MessageNameResolution { get; set; }

        [ConfigurationMap("NotesSentItemsDestination")]
        public NotesSentItemsDestination SentItemsDestination { get; set; }

        /// <summary>
        /// Holds name and value string pairs mapped under the custom views key rather than a key
        /// with the property's own name; like the other lists it is null until set.
        /// </summary>
        [ConfigurationMap("NotesCustomViews")]
        public List<NameValueStringPair> MigrateNonStandardViews { get; set; }

        [ConfigurationMap("NotesServerToIPMapping")]
        public List<NameValueStringPair> ServerToIPMapping { get; set; }

        [ConfigurationMap("NotesRemoveXHeaders")]
        public bool RemoveXHeaders { get; set; }

        /// <summary>
        /// The key says ConvertToMime with no mention of Rtf, so the property and key names differ
        /// here as well.
        /// </summary>
        [ConfigurationMap("NotesConvertToMime")]
        public bool ConvertRtfToMime { get; set; }

        [ConfigurationMap("NotesDomainReplacement")]
        public string DomainReplacement { get; set; }
    }
}
