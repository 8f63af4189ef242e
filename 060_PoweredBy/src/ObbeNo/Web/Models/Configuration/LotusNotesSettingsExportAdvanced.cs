/*
 * Holds the advanced export settings for a Notes source as plain settable properties, each tagged
 * with a ConfigurationMap key naming the stored setting it corresponds to. The class has no logic
 * or validation of its own. Lists start as null until assigned, and bools, the int and the enums
 * start at their zero defaults.
 */
using mireza.Migration.Core;
using PoweredBy.Domain;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.CoExistence;
using PoweredBy.DataAccess;
using System.Collections.Generic;

namespace PoweredBy.Web.Models.Configuration
{
	public class LotusNotesSettingsExportAdvanced
    {
		#region public properties

        [ConfigurationMap("NotesResourceDatabase")]
		public string ResourceDatabase { get; set; }
        [ConfigurationMap("NotesResourceViews")]
		public List<string> ResourceViews { get; set; }
        [ConfigurationMap("NotesUserDatabase")]
		public string UserDatabase { get; set; }
        [ConfigurationMap("NotesUserView")]
		public string UserView { get; set; }
        /// <summary>
        /// The key name differs from the property name here, so search by key
        /// "NotesImportNameField" rather than by property name when tracing this setting.
        /// </summary>
        [ConfigurationMap("NotesImportNameField")]
		public string ImportNameAttribute { get; set; }
        /// <summary>
        /// The property name and its key diverge: it is called AccountProcessing but is keyed
        /// "NotesArchiveMigration".
        /// </summary>
        [ConfigurationMap("NotesArchiveMigration")]
		public ArchiveMigration AccountProcessing { get; set; }
        [ConfigurationMap("NotesNameResolutionAppointments")]
		public NotesNameResolution AppointmentNameResolution { get; set; }
        [ConfigurationMap("NotesResourceCalendarView")]
		public string ResourceAppointmentsViewName { get; set; }
        /// <summary>
        /// Keyed "NotesIgnoreResourceAppointmentsWithoutConfig" even though the property name
        /// speaks of unresolvable owners.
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
        /// <summary>
        /// Each item kind has its own list of form types, so changing one list leaves the others
        /// untouched.
        /// </summary>
        [ConfigurationMap("NotesMailFormTypes")]
		public List<string> MailFormTypes { get; set; }
        [ConfigurationMap("NotesAppointmentFormTypes")]
		public List<string> AppointmentFormTypes { get; set; }
        [ConfigurationMap("NotesGroupFormTypes")]
		public List<string> GroupFormTypes { get; set; }
        [ConfigurationMap("NotesContactFormTypes")]
		public List<string> ContactFormTypes { get; set; }
        /// <summary>
        /// Keyed "NotesResourceFormTypes", without the word Appointment that the property name has.
        /// </summary>
        [ConfigurationMap("NotesResourceFormTypes")]
		public List<string> ResourceAppointmentFormTypes { get; set; }
        [ConfigurationMap("NotesNameResolutionEmail")]
		public NotesNameResolution MessageNameResolution { get; set; }
        [ConfigurationMap("NotesSentItemsDestination")]
		public NotesSentItemsDestination SentItemsDestination { get; set; }
        /// <summary>
        /// Stored under "NotesCustomViews" as name/value pairs.
        /// </summary>
        [ConfigurationMap("NotesCustomViews")]
		public List<mireza.Common.NameValueStringPair> MigrateNonStandardViews { get; set; }
        [ConfigurationMap("NotesServerToIPMapping")]
		public List<mireza.Common.NameValueStringPair> ServerToIPMapping { get; set; }
        [ConfigurationMap("NotesRemoveXHeaders")]
		public bool RemoveXHeaders { get; set; }
        [ConfigurationMap("NotesConvertToMime")]
		public bool ConvertRtfToMime { get; set; }
        [ConfigurationMap("NotesDomainReplacement")]
		public string DomainReplacement { get; set; }
        /// <summary>
        /// Defaults to zero when not set, and the unit is not shown here.
        /// </summary>
        [ConfigurationMap("NotesStartupDelay")]
		public int StartupDelay { get; set; }

		#endregion
	}
}
