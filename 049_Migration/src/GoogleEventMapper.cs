/*
 * Translates calendar events in both directions between Google Calendar API events and
 * InternalAppointment objects. ToInternalAppointment builds a fresh mapper, fills
 * AppointmentResult from an Event, and runs the attendee, visibility, date, location and reminder
 * steps in turn. BuildEvent does the reverse: it fills a new Event through the organiser, date,
 * attendee, visibility, reminder and conference steps, then returns the mapper itself so callers
 * can read the Event and its label. Attendee response states travel inside recipient strings as an
 * address, a colon and an AttendeeResponseStatus number; the import side writes that suffix and
 * the export side parses it back. Addresses ending in @gmail.com are dropped, mapped or replaced
 * depending on the migration platform and the supplied user mapping.
 */
using Google.Apis.Calendar.v3.Data;

using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;


using NLog;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using AutoMapper;
using Newtonsoft.Json;
using Google.GData.Client;
using mireza.Migration.Google;

// Converter for calendar items to appointment format
internal sealed class GoogleEventMapper : IEntryContainer
{


    #region Private Constants

    /// <summary>
    /// Shared by every instance; the logger name does not match the class name, so log filters must
    /// use "CalendarConverter".
    /// </summary>
    private static readonly Logger Log = LogManager.GetLogger( "CalendarConverter" );

    /// <summary>
    /// Built once per type and reused by both directions: each map is declared with ReverseMap, so
    /// the same mapper turns Google conference types into their Internal mirrors on import and back
    /// into Google types on export.
    /// </summary>
    private static readonly IMapper CONFlatMapper = new MapperConfiguration( cfg =>
  {
      cfg.CreateMap<ConferenceData, InternalConferenceData>().ReverseMap();
      cfg.CreateMap<ConferenceSolution, InternalConferenceSolution>().ReverseMap();
      cfg.CreateMap<EntryPoint, InternalEntryPoint>().ReverseMap();
      cfg.CreateMap<ConferenceSolutionKey, InternalConferenceSolutionKey>().ReverseMap();
      cfg.CreateMap<ConferenceParameters, InternalConferenceParameters>().ReverseMap();
      cfg.CreateMap<ConferenceParametersAddOnParameters, InternalConferenceParametersAddOnParameters>().ReverseMap();
  } ).CreateMapper();

    /// <summary>
    /// Resolved once when the type is first used, through StringLookup; it is public and static, so
    /// any code can read or overwrite it.
    /// </summary>
    public static string DefaultValue = StringLookup.bpk( -1515426191 );

    #endregion



    #region Private Members


    /// <summary>
    /// Target of the export path; it stays null on a mapper created by ToInternalAppointment, and
    /// the export helpers read it without null checks, so they must only run after SetEvent.
    /// </summary>
    private Event appointmentItem = null;

    /// <summary>
    /// Backing value for GetLabel and SetLabel; BuildEvent stores the appointment id here rather
    /// than a calendar name.
    /// </summary>
    private string currentCalendarName;

    /// <summary>
    /// Target of the import path; it is null until ToInternalAppointment calls SetAppointment, and
    /// every import helper writes into it.
    /// </summary>
    private InternalAppointment AppointmentResult;

    /// <summary>
    /// Supplies the migration options read by the instance helpers, such as the platform, privacy
    /// mode, attendee limit and forced acceptance.
    /// </summary>
    private readonly Configuration Config;


    #endregion

    #region Constructor

    /// <summary>
    /// Private so that instances only come from ToInternalAppointment or BuildEvent, which each set
    /// up the one direction they need.
    /// </summary>
    private GoogleEventMapper( Configuration configuration )
    {
        this.Config = configuration;
    }

    #endregion



    public InternalAppointment GetAppointment()
    {
        return this.AppointmentResult;
    }

    public void SetAppointment( InternalAppointment value )
    {
        this.AppointmentResult = value;
    }

    public Event GetEvent()
    {
        return this.appointmentItem;
    }

    public void SetEvent( Event value )
    {
        this.appointmentItem = value;
    }



    #region Public Members


    #region Entry Container


    /// <summary>
    /// Part of the IEntryContainer contract; this mapper holds no AbstractEntry, so it always
    /// returns null.
    /// </summary>
    public AbstractEntry GetEntry()
    {
        return null;
    }

    /// <summary>
    /// Does nothing on purpose within this class: any value passed in is discarded.
    /// </summary>
    public void SetEntry( AbstractEntry value )
    {
    }

    public string GetLabel()
    {
        return this.currentCalendarName;
    }

    public void SetLabel( string value )
    {
        this.currentCalendarName = value;
    }

    #endregion

    #region IsResourceAccount

    /// <summary>
    /// Is the organiser an external gmail account?
    /// </summary>
    /// <param name="email"></param>
    /// <returns></returns>
    private static bool IsResourceAccount( string email )
    {
        // Null or empty input counts as not a resource, so callers may pass unchecked attendee
        // addresses.
        if ( string.IsNullOrEmpty( email ) )
        {
            Log.Debug( "CalendarConvert.IsInternalAppointmentDomain: 'from address is missing'" );
            return false;
        }

        // Case-insensitive here, unlike the other @gmail.com suffix checks in this class, which
        // use the default comparison.
        return email.EndsWith( "@gmail.com", StringComparison.OrdinalIgnoreCase );
    }

    #endregion



    #region GetRecurrenceRule
    /// <summary>
    /// Joins the recurrence lines of a Google calendar event
    /// </summary>
    /// <param name="item">Google calendar event</param>
    /// <returns>Recurrence lines, or an empty string</returns> 
    public static string GetRecurrenceRule( Event item )
    {
        // A null or empty Recurrence list yields string.Empty, which HandleDatesToGoogle and
        // GetTimeZone later treat as "not recurring".
        if ( item.Recurrence != null && item.Recurrence.Count > 0 )
        {
            StringBuilder sb = new StringBuilder();
            foreach ( string str in item.Recurrence )
            {
                // AppendLine puts a newline after every rule line, including the last one; the
                // export side splits on CR and LF with empty entries removed, so the trailing
                // newline does no harm.
                sb.AppendLine( str );
            }
            return sb.ToString();
        }
        else
        {
            return string.Empty;
        }
    }

    #endregion


    #region ToInternalAppointment

    /// <summary>
    /// Converts a Google calendar event to an internal appointment
    /// </summary>
    /// <param name="configuration"></param>
    /// <param name="eventItem"></param>
    /// <param name="internalId"></param>
    /// <param name="userEmailAddress"></param>
    /// <returns></returns>
    public static InternalAppointment ToInternalAppointment( Configuration configuration, Event eventItem, string internalId, string userEmailAddress, string calendarName, string fallbackEmail, string legacyId, string sourceId )
    {

        // Each call gets its own mapper, so no state leaks from one event to the next.
        GoogleEventMapper converter = new GoogleEventMapper( configuration );
        converter.SetAppointment( new InternalAppointment( configuration, userEmailAddress ) );
        converter.AppointmentResult.CalendarName = calendarName;

        converter.AppointmentResult.UserId = userEmailAddress;
        converter.AppointmentResult.Id = internalId;
        converter.AppointmentResult.MessageId = eventItem.Id;
        converter.AppointmentResult.LegacyId = legacyId;
        // Only the exact status "confirmed" counts as accepted; "tentative", "cancelled" or a null
        // status all give false.
        converter.AppointmentResult.Accepted = "confirmed".Equals( eventItem.Status );
        converter.AppointmentResult.CalendarSourceId = sourceId;

        if ( eventItem.Summary != null )
        {
            converter.AppointmentResult.Title = eventItem.Summary;
        }

        // Hangout links and conference data are copied only when GoogleExportMigrateHangoutLinks
        // is on; otherwise they are left unset on the appointment.
        if ( eventItem.HangoutLink != null && configuration.GoogleExportMigrateHangoutLinks )
        {
            converter.AppointmentResult.HangoutLink = eventItem.HangoutLink;
        }

        if ( !string.IsNullOrEmpty( eventItem.ICalUID ) )
        {
            // The iCal UID goes through GetCommonId rather than being copied as is, so CommonId
            // may carry a configured prefix; BuildEvent compares against
            // AppointmentCommonUidPrefixValue for that reason.
            converter.AppointmentResult.CommonId = InternalAppointment.GetCommonId( configuration, eventItem.ICalUID );
        }

        if ( !string.IsNullOrEmpty( eventItem.Description ) )
        {
            converter.AppointmentResult.HtmlContent = eventItem.Description;
        }

        if ( configuration.GoogleExportMigrateHangoutLinks )
        {
            if ( eventItem.ConferenceData != null )
            {
                converter.AppointmentResult.ConferenceData = CONFlatMapper.Map<InternalConferenceData>( eventItem.ConferenceData );
            }
        }



        // Must run before the organiser fallback below, because it may already set FromAddress
        // from an attendee flagged as organiser; the fallback only fills FromAddress when it is
        // still empty.
        converter.HandleOriginalAddress( eventItem );

        converter.HandleVisibilityFieldFromGoogle( eventItem );

        // HandleDates dereferences eventItem.Start and eventItem.End, so events without both will
        // throw here.
        converter.HandleDates( eventItem );

        converter.HandleLocation( eventItem );

        converter.PopulateReminders( eventItem );


        // Organiser fallback: used only when no qualifying attendee carried the organiser flag and
        // the event itself names an organiser email.
        if ( string.IsNullOrEmpty( converter.AppointmentResult.FromAddress )
            && ( eventItem.Organizer != null )
            && !string.IsNullOrEmpty( eventItem.Organizer.Email ) )
        {
            // outside a Google to Google migration gmail.com organisers
            // fall back to the supplied address
            if ( !IsGoogleToGoogleMigration( configuration.MigrationPlatformImport )
                  && eventItem.Organizer.Email.EndsWith( "@gmail.com" ) )
            {
                // The real gmail.com organiser is replaced by the caller-supplied fallbackEmail
                // and its display name is not copied.
                converter.AppointmentResult.FromAddress = fallbackEmail;
            }
            else
            {
                converter.AppointmentResult.FromAddress = eventItem.Organizer.Email;
                if ( !string.IsNullOrEmpty( eventItem.Organizer.DisplayName ) )
                {
                    converter.AppointmentResult.FromName = eventItem.Organizer.DisplayName;
                }
            }
        }



        // IsInternalAppointmentDomain is true when there is at least one To or Cc recipient, so an
        // owned appointment with no recipients is marked as not a meeting.
        if ( converter.AppointmentResult.IsOwner
            && !IsInternalAppointmentDomain( converter.AppointmentResult ) )
        {
            // an external meeting
            converter.AppointmentResult.ExchangeIsMeeting = false;
        }

        // populate the categories with the color id for import
        if ( eventItem.ColorId != null )
        {
            // If ColorId is not a number, TryParse leaves colorId at 0, and a category with
            // ColorIndex 0 is still added.
            int colorId = 0;
            int.TryParse( eventItem.ColorId, out colorId );

            ColoredCategory newCategory = new ColoredCategory()
            {
                ColorIndex = colorId
            };
            converter.AppointmentResult.Categories.Add( newCategory );
        }

        return converter.AppointmentResult;
    }

    #region IsInternalAppointmentDomain

    private static bool IsInternalAppointmentDomain( InternalAppointment item )
    {
        // A recipient in either list counts; resource recipients are not considered here.
        return item.ToList.Count > 0 || item.CcList.Count > 0;
    }

    #endregion


    #region BuildEvent

    /// <summary>
    /// Creates a google calendar item from the internal appointment
    /// </summary>
    /// <param name="configuration"></param>
    /// <param name="userConfiguration"></param>
    /// <param name="item"></param>
    /// <param name="targetUserEmailAddress"></param>
    /// <param name="calendarId"></param>
    /// <param name="addRecipientsAdAttendees"></param>
    /// <returns></returns>
    public static GoogleEventMapper
        BuildEvent( Configuration configuration,
                    UserConfiguration userConfiguration,
                    InternalAppointment item,
                    string targetUserEmailAddress,
                    string calendarId,
                    bool addRecipientsAdAttendees,
                    Dictionary<string, string> userMapping )
    {
        Log.Debug( "ConvertFromInternalToGoogleCalendar: ",
            item.Id );

        // A new mapper per call, so the returned instance carries only this appointment's Event
        // and label.
        GoogleEventMapper converter = new GoogleEventMapper( configuration );

        converter.SetEvent( new Event() );
        // The stored CommonId is reused as the iCal UID unless it is empty or equals the
        // configured prefix value on its own; in those cases a new GUID is used so Google still
        // gets a unique UID.
        if ( !string.IsNullOrEmpty( item.CommonId )
            && !configuration.AppointmentCommonUidPrefixValue.Equals( item.CommonId ) )
        {
            converter.GetEvent().ICalUID = item.CommonId;
        }
        else
        {
            converter.GetEvent().ICalUID = Guid.NewGuid().ToString();
        }

        // The attendee list must exist before HandleFromAddress, which may add the organiser as
        // the first attendee; later attendee steps check this list to skip addresses that are
        // already present.
        converter.GetEvent().Attendees =
            new List<Google.Apis.Calendar.v3.Data.EventAttendee>();

        converter.HandleFromAddress( item, userMapping );


        // With a subject tag configured, the tag is appended after one space; a title and a tag of
        // "X" give "title X".
        converter.GetEvent().Summary = item.Title +
            ( string.IsNullOrEmpty( configuration.AppointmentSubjectTag )
                ? string.Empty
                 : " " + configuration.AppointmentSubjectTag );
        converter.GetEvent().Description = GetCalendarDescription( item, configuration );

        // BuildEvent passes calendarId into the parameter named userEmailAddress, and GetTimeZone
        // and GetAllDayDate use that value as a key into OlsonMap.
        converter.HandleDatesToGoogle( item, calendarId );
        if ( !string.IsNullOrEmpty( item.Location ) )
        {
            converter.GetEvent().Location = item.Location;
        }

        // add attendees get
        converter.HandleAddAttendees( item, userMapping );
        converter.HandleVisibilityFieldToGoogle( item );


        // The static overload then adds the target user, or the appointment owner when no target
        // is given, unless that address is already an attendee; this attendee is not counted
        // against the attendee limit.
        HandleAddAttendees( configuration, item, targetUserEmailAddress, converter );

        converter.PopulateReminders( item );

        // Conference data is copied only under the same rule that keeps the hangout link out of
        // the description, so exactly one of the two carries the link.
        HandleConferenceData( item, converter, configuration );

        converter.SetLabel( item.Id );

        //force-busy
        if ( configuration.ForceBusyStatus
          && item.FreeBusyType == FreeBusyType.Busy )

        {
            converter.GetEvent().Transparency = "opaque";
        }



        #region Coloring

        // Only the first category's color is used; appointments without categories keep Google's
        // default color.
        if ( configuration.GoogleColoredCategories
            && item.Categories != null
            && item.Categories.Count > 0 )
        {

            var index = item.Categories[0].ColorIndex;


            if ( index > 0 )
            {
                var googleColor = string.Empty;

                // Migrate directly from google - already in Google ID format - send index instead
                if ( configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration )
                {
                    // On a Google-to-Google export the stored index already is a Google color id,
                    // so its number is written as text.
                    googleColor = String.Format( "{0}", item.Categories[0].ColorIndex );
                }
                else
                {
                    googleColor = ColorMapper.GetGoogleColor( index );
                }


                // An empty result from ColorMapper leaves ColorId unset rather than sending an
                // empty id.
                if ( !string.IsNullOrEmpty( googleColor ) )
                {
                    converter.GetEvent().ColorId = googleColor;
                }
            }
            else
            {
                // For a category without a positive index, a color id comes from the category
                // name's hash: masking with 10 keeps only bits 1 and 3, giving 0, 2, 8 or 10, and
                // adding one gives 1, 3, 9 or 11.
                converter.GetEvent().ColorId = ( ( ( item.Categories[0].Name.GetHashCode() & 10 ) + 1 ).ToString() );
            }
        }

        #endregion

        // Populate extended property with the original migration item Id

        converter.GetEvent().ExtendedProperties = new Event.ExtendedPropertiesData()
        {
            Private__ = new Dictionary<string, string> { { "emailMigrationAppointmentId", item.Id } }
        };


        // The check avoids serializing the whole event when trace logging is off.
        if ( Log.IsTraceEnabled )
        {
            Log.Trace( "Goggle converter", JsonConvert.SerializeObject( converter.GetEvent() ) );
        }
        return converter;
    }

    private static void HandleConferenceData( InternalAppointment item, GoogleEventMapper converter, Configuration configuration )
    {
        if ( CanMigrateHangoutLink( configuration, item ) )
        {
            // Maps the internal conference structure back to the Google type with the same
            // bidirectional mapper used on import.
            converter.GetEvent().ConferenceData = CONFlatMapper.Map<ConferenceData>( item.ConferenceData );
        }
    }

    private static bool CanMigrateHangoutLink( Configuration configuration, InternalAppointment item )
    {
        // True only when migration of hangout links is enabled and the appointment actually has
        // conference data.
        return configuration.GoogleExportMigrateHangoutLinks &&
               item.ConferenceData != null;
    }

    private static string GetCalendarDescription( InternalAppointment item, Configuration configuration )
    {
        var result = string.Empty;
        // HTML content is preferred; text content is used only when HTML is empty, and both pass
        // through StripHtmlAgility.
        if ( !string.IsNullOrEmpty( item.HtmlContent ) )
        {
            result = StringUtil.StripHtmlAgility( item.HtmlContent, true );
        }
        else if ( !string.IsNullOrEmpty( item.TextContent ) )
        {
            result = StringUtil.StripHtmlAgility( item.TextContent, true );
        }
        // When conference data cannot be sent, the hangout link is kept as text instead: "abc"
        // becomes "abc", a blank line, "Hangouts link: " plus the link, and a final newline; an
        // empty body starts with two newlines.
        if ( !CanMigrateHangoutLink( configuration, item ) && !string.IsNullOrEmpty( item.HangoutLink ) )
        {
            if ( !result.EndsWith( Environment.NewLine ) )
            {
                result += Environment.NewLine;
            }

            result += Environment.NewLine;
            result += $"Hangouts link: {item.HangoutLink}";
            result += Environment.NewLine;
        }
        return result;
    }

    private static void HandleAddAttendees(
        Configuration configuration,
        InternalAppointment item,
        string targetUserEmailAddress,
        GoogleEventMapper converter )
    {
        // With no target user, the organiser address comes from the appointment owner's UserId via
        // GoogleAddressUtil for the import direction.
        var organizer =
            targetUserEmailAddress == null
                ? GoogleAddressUtil.GetEmail( item.UserId, configuration, Direction.Import )
                : targetUserEmailAddress;

        // Exact, case-sensitive comparison against the attendees collected so far; if the address
        // is already there, nothing else happens.
        if ( converter.GetEvent().Attendees.Any( attendee => attendee.Email == organizer ) )
        {
            // attending item = skip
            return;
        }


        // For a gmail.com target user who is already the event organiser, no attendee entry is
        // added.
        if ( !string.IsNullOrEmpty( targetUserEmailAddress )
             && targetUserEmailAddress.EndsWith( "@gmail.com" ) )
        {
            if ( !string.IsNullOrEmpty( converter.GetEvent().Organizer?.Email )
                 && string.Equals( converter.GetEvent().Organizer.Email, targetUserEmailAddress ) )
            {
                // if the attendee is the organiser skip
                return;
            }
        }

        if ( targetUserEmailAddress != null )
        {
            // With a target user, the address is URL-decoded before the default-recipient check,
            // while the undecoded value is the one added, and its resource flag comes from
            // IsResourceAccount.
            if ( !item.CheckDefaultRecipient( System.Web.HttpUtility.UrlDecode( organizer ) ) )
            {
                converter.GetEvent().Attendees.Add(
                  new EventAttendee
                  {
                      Email = organizer,
                      ResponseStatus = "needsAction",
                      Resource = IsResourceAccount( organizer )
                  } );
            }
        }
        else
        {
            // Without a target user, the address is checked as is and always added with Resource
            // false.
            if ( !item.CheckDefaultRecipient( organizer ) )
            {
                converter.GetEvent().Attendees.Add(
                      new EventAttendee
                      {
                          Email = organizer,
                          ResponseStatus = "needsAction",
                          Resource = false
                      } );
            }
        }

    }

    #endregion

    #region SetOrganizer
    private void HandleFromAddress( InternalAppointment appointmentRequest,
                                    Dictionary<string, string> userMapping )
    {
        // A missing FromAddress leaves the event without an organiser and adds no attendee.
        var organizerAddress = appointmentRequest.FromAddress;
        if ( string.IsNullOrEmpty( organizerAddress ) )
        {
            return;
        }

        // Lower-cased first, so the userMapping lookup and the gmail.com suffix test both work on
        // lower-case keys.
        organizerAddress = organizerAddress.ToLowerInvariant();
        if ( organizerAddress.EndsWith( "@gmail.com" ) )
        {
            if ( userMapping.ContainsKey( organizerAddress ) )
            {
                // replaced domain organiser
                Log.Trace( "HandleFromAddress: overriding organiser", organizerAddress );
                // A mapped gmail.com address is replaced by its mapped value and then goes through
                // the same validity check and attendee step as any other address.
                organizerAddress = userMapping[organizerAddress];
            }
            else
            {
                // hide external gmail address
                Log.Trace( "HandleFromAddress: ghost organiser", organizerAddress );
                // An unmapped gmail.com organiser is dropped entirely: no Organizer is set and no
                // attendee is added.
                return;
            }
        }
        else
        {
            // replace organiser domain with target domain address
            DomainReplacer
                .ReplaceDomainAddreses( ref organizerAddress
                                      , DomainReplacementType.ReplaceDestination
                                     , Config );
        }

        // An address that fails validation after mapping or replacement leaves the event without
        // an organiser.
        if ( StringUtil.IsValidEmail( organizerAddress ) )
        {
            appointmentItem.Organizer = new Event.OrganizerData
            {
                Email = organizerAddress,
                DisplayName = string.IsNullOrEmpty( appointmentRequest.FromName )
                    ? null
                    : GetStringWithoutEmailSpecialChars( appointmentRequest )
            };

            // A non-gmail organiser is also added as a needsAction attendee unless an attendee
            // with that address already exists (case-insensitive), which places it first in the
            // list built by BuildEvent.
            if ( !organizerAddress.EndsWith( "@gmail.com" ) )
            {
                if ( !appointmentItem
                       .Attendees
                       .Any( a => a.Email.Equals( organizerAddress, StringComparison.OrdinalIgnoreCase ) ) )
                {
                    appointmentItem.Attendees.Add( new EventAttendee()
                    {
                        Email = organizerAddress,
                        ResponseStatus = "needsAction",
                        Resource = IsResourceAccount( organizerAddress )
                    } );
                }
            }
        }
    }

    private static string GetStringWithoutEmailSpecialChars( InternalAppointment appointmentRequest )
    {
        // ReplaceAll is called with the characters in SPECIAL_CHARACTERS and an empty replacement.
        return appointmentRequest.FromName.ReplaceAll( SPECIAL_CHARACTERS, string.Empty );
    }

    /// <summary>
    /// Declared after the method that uses it; as a static readonly array it is initialized when
    /// the type loads, so the order in the file does not matter.
    /// </summary>
    private static readonly char[] SPECIAL_CHARACTERS = new[] { '.',  ',',  '[' ,  ']','<','>', '\\', '@',  ':',  ';', };

    #endregion

    #region HandleOriginalAddress

    /// <summary>
    /// handles non-migrated calendar entry addresses
    /// </summary>
    /// <param name="eventItem"></param>
    private void HandleOriginalAddress( Event eventItem )
    {
        // Attendees with a missing or invalid email are skipped, so they produce neither an
        // organiser nor a recipient.
        if ( eventItem.Attendees != null && eventItem.Attendees.Count > 0 )
        {
            foreach ( EventAttendee attendee in eventItem.Attendees )
            {
                if ( attendee.Email == null
                    || !StringUtil.IsValidEmail( attendee.Email ) )
                {
                    // skip invalid email addresses
                    continue;
                }

                // Outside a Google-to-Google migration, gmail.com attendees are left out; in a
                // Google-to-Google migration every valid attendee is kept.
                if ( IsGoogleToGoogleMigration( Config.MigrationPlatformImport )
                    || !attendee.Email.EndsWith( "@gmail.com" ) )
                {
                    string targetAddress = attendee.Email.ToLowerInvariant();


                    // The attendee flagged as organiser becomes FromAddress instead of a
                    // recipient; if several carry the flag, the last one wins.
                    if ( attendee.Organizer != null && attendee.Organizer.Value )
                    // make internal domain the organizer
                    {
                        AppointmentResult.FromAddress = targetAddress;
                        if ( !string.IsNullOrEmpty( attendee.DisplayName ) )
                        {
                            AppointmentResult.FromName = attendee.DisplayName;
                        }

                    }
                    else
                    {
                        if ( attendee.ResponseStatus != null )
                        {
                            if ( "needsAction".Equals( attendee.ResponseStatus ) )
                            {
                                // Each recipient is stored as the lower-cased address, a colon and
                                // the numeric status, which HandleAddAttendees(string, ...) later
                                // splits apart on the last colon.
                                targetAddress = targetAddress + ":" + ( (int)AttendeeResponseStatus.None ).ToString();
                            }
                            else if ( "declined".Equals( attendee.ResponseStatus ) )
                            {
                                targetAddress = targetAddress + ":" + ( (int)AttendeeResponseStatus.Declined ).ToString();
                            }
                            else if ( "tentative".Equals( attendee.ResponseStatus ) )
                            {
                                targetAddress = targetAddress + ":" + ( (int)AttendeeResponseStatus.Tentative ).ToString();
                            }
                            else if ( "accepted".Equals( attendee.ResponseStatus ) )
                            {
                                targetAddress = targetAddress + ":" + ( (int)AttendeeResponseStatus.Accepted ).ToString();
                            }
                        }
                        else
                        {
                            // A missing response status is stored as Tentative, whereas an
                            // unrecognised status string leaves the address with no suffix.
                            targetAddress = targetAddress + ":" + ( (int)AttendeeResponseStatus.Tentative ).ToString();
                        }

                        // Every non-organiser attendee that passes the filters goes into the To
                        // list.
                        AppointmentResult.AddTo( targetAddress );
                    }

                }
            }
        }
    }



    #endregion

    #region HandleAddAttendees

    private void HandleAddAttendees( string attendeeAddress, Dictionary<string, string> userMapping )
    {

        string targetAddress = attendeeAddress;

        if ( string.IsNullOrEmpty( targetAddress ) )
        {
            return;
        }


        // The last colon separates address and status, so a value such as name:N gives address
        // name and status N, and any earlier colons stay part of the address.
        int index = targetAddress.LastIndexOf( ':' );
        // Default status when there is no suffix, or when it is empty: accepted under
        // ForceAppointmentAcceptance, otherwise needsAction.
        string status = Config.ForceAppointmentAcceptance
                                ? "accepted"
                                : "needsAction";


        if ( index > -1 )
        {
            // A trailing colon with nothing after it keeps the default status but is still cut off
            // the address below.
            if ( index < targetAddress.Length - 1 )
            {
                status = Config.ForceAppointmentAcceptance
                            ? "accepted"
                            : ConvertStatus( targetAddress.Substring( index + 1 ) );

            }

            targetAddress = targetAddress.Substring( 0, index );
        }

        // Unlike HandleFromAddress, this suffix test is case-sensitive and the address is not
        // lower-cased first, so mapping only matches lower-case keys.
        if ( targetAddress.EndsWith( "@gmail.com" ) )
        {
            if ( userMapping.ContainsKey( targetAddress ) )
            {
                // replaced domain organiser
                Log.Trace( "HandleAddAttendees: overriding attendee", targetAddress );
                targetAddress = userMapping[targetAddress];
            }
            else
            {
                // hide external gmail address
                Log.Trace( "HandleAddAttendees: ghost attendee", targetAddress );
                // Unmapped gmail.com attendees are left off the Google event.
                return;
            }
        }
        else
        {
            // replace organiser domain with target domain address
            DomainReplacer
                .ReplaceDomainAddreses( ref targetAddress,
                                        DomainReplacementType.ReplaceDestination,
                                        Config );
        }

        // The duplicate check here repeats the one inside IsValidAttendee; either way, an address
        // already present under any casing is not added again.
        if ( IsValidAttendee( targetAddress )
            && !appointmentItem
               .Attendees.Any( a => a.Email.Equals( targetAddress, StringComparison.OrdinalIgnoreCase ) ) )
        {
            appointmentItem.Attendees.Add(
                   new EventAttendee()
                   {
                       Email = targetAddress,
                       ResponseStatus = status,
                       Resource = IsResourceAccount( targetAddress )
                   }
            );
        }

    }

    #region IsValidAttendee

    private bool IsValidAttendee( string email )
    {
        if ( string.IsNullOrEmpty( email ) )
        {
            // Empty input, addresses that fail StringUtil.IsValidEmail, and addresses already
            // present in the attendee list (case-insensitive) are all rejected.
            return false;
        }
        if ( !StringUtil.IsValidEmail( email ) )
        {
            return false;
        }
        if ( appointmentItem
                .Attendees.FirstOrDefault(
                    attendee => email.Equals( attendee.Email, StringComparison.OrdinalIgnoreCase ) ) != null )
        {
            return false;
        }

        return true;
    }

    #endregion

    #region ConvertStatus
    private static string ConvertStatus( string attendeeStatus )
    {
        // The starting value is overwritten by TryParse, which sets status to 0 on failure; the
        // fallback for non-numeric input is the "tentative" return at the end.
        int status = (int)AttendeeResponseStatus.Tentative;
        if ( int.TryParse( attendeeStatus, out status ) )
        {
            if ( status == (int)AttendeeResponseStatus.None )
            {
                return "needsAction";
            }
            else if ( status == (int)AttendeeResponseStatus.Declined )
            {
                return "declined";
            }
            else if ( status == (int)AttendeeResponseStatus.Tentative )
            {
                return "tentative";
            }
            else if ( status == (int)AttendeeResponseStatus.Accepted )
            {
                return "accepted";
            }

            // A number that matches none of the four known statuses maps to needsAction.
            return "needsAction";

        }

        // Non-numeric status text maps to tentative, the same default the import side uses when
        // Google gives no response status.
        return "tentative";
    }

    #endregion


    private void HandleAddAttendees( InternalAppointment item,
                                     Dictionary<string, string> userMapping )
    {
        // AddRange is called on the list returned by item.ToList, and Resource and Cc entries are
        // appended to that list in this order.
        List<string> allAttendees = item.ToList;
        allAttendees.AddRange( item.ResourceList );
        allAttendees.AddRange( item.CcList );
        foreach ( string attendeeAddress in allAttendees )
        {
            // internal domain limits - API errors if exceeded
            if ( appointmentItem.Attendees.Count < Config.MaxAppointmentAttendees - 1 )
            {
                HandleAddAttendees( attendeeAddress, userMapping );
            }

        }
    }


    #endregion

    #region HandleVisibility


    private void HandleVisibilityFieldFromGoogle( Event eventItem )
    {
        // Only the exact value "private" counts; "confidential", "public", "default" or null all
        // import as not private.
        AppointmentResult.Private = "private".Equals( eventItem.Visibility );
    }

    private void HandleVisibilityFieldToGoogle( InternalAppointment item )
    {
        // A configured privacy mode overrides the source; only RespectSource, or any unlisted
        // value, looks at item.Private, and then anything not private becomes public.
        switch ( Config.AppointmentPrivacy )
        {
            case AppointmentPrivacy.PublicDomain:
                appointmentItem.Visibility = "public";
                break;

            case AppointmentPrivacy.Confidential:
                appointmentItem.Visibility = "confidential";
                break;

            case AppointmentPrivacy.Private:
                appointmentItem.Visibility = "private";
                break;

            case AppointmentPrivacy.RespectSource:
            default:
                if ( item.Private )
                {
                    appointmentItem.Visibility = "private";
                }
                else
                {
                    appointmentItem.Visibility = "public";
                }
                break;
        }

    }

    #endregion

    #region HandleDates

    private void HandleDates( Event eventItem )
    {
        // this field enables recurring appointment logic
        AppointmentResult.RecurranceRule = GetRecurrenceRule( eventItem );

        AppointmentResult.StartDate = GoogleAppointmentDateParser.ParseStartDate( eventItem );

        // A missing zone becomes string.Empty rather than null, and the WindowsTzId step below
        // relies on that.
        AppointmentResult.TzId = eventItem.Start.TimeZone ?? string.Empty;

        AppointmentResult.EndDate = GoogleAppointmentDateParser.ParseEndDate( eventItem );

        AppointmentResult.EndTzId = eventItem.End.TimeZone ?? string.Empty;

        // Google gives all-day events a Date and no DateTime, so a non-empty Start.Date is what
        // marks an all-day appointment.
        AppointmentResult.AllDay
            = !string.IsNullOrEmpty( eventItem.Start.Date );

        // WindowsTzId is set only for zones found in TimeZoneUtil.OlsonMap; any other zone leaves
        // it unchanged.
        if ( ( !string.IsNullOrEmpty( AppointmentResult.TzId )
             && ( TimeZoneUtil.OlsonMap.ContainsKey( AppointmentResult.TzId ) ) ) )
        {
            AppointmentResult.WindowsTzId =
                TimeZoneUtil.OlsonMap[AppointmentResult.TzId].WindowsName;
        }

        // A null or "transparent" value sets ShowBusy true with Free; any other value such as
        // "opaque" sets ShowBusy false with Busy, and HandleDatesToGoogle reads ShowBusy when
        // exporting.
        if ( eventItem.Transparency == null || "transparent".Equals( eventItem.Transparency ) )
        // default is transparency with empty value or value transparency
        {
            AppointmentResult.ShowBusy = true;
            AppointmentResult.FreeBusyType = FreeBusyType.Free;
        }
        else
        {
            AppointmentResult.ShowBusy = false;
            AppointmentResult.FreeBusyType = FreeBusyType.Busy;

        }


    }

    #endregion

    #region HandleDatesToGoogle

    private void HandleDatesToGoogle( InternalAppointment item, string userEmailAddress )
    {
        // All-day appointments get a null DateTimeRaw and a Date instead, since Google expects one
        // of the two.
        appointmentItem.Start = new EventDateTime()
        {
            DateTimeRaw = item.AllDay
                              ? null
                              : DateTimeUtility.GetRFC3339String( item.StartDate ),
            TimeZone = GetTimeZone( item, userEmailAddress, true )
        };

        if ( item.AllDay )
        {
            appointmentItem.Start.Date = GetAllDayDate( item.AllDayStartDateString, item.StartDate, userEmailAddress );
        }

        // need to explictly date align the end date for all day appointments
        appointmentItem.End = new EventDateTime()
        {
            DateTimeRaw = item.AllDay
                        ? null
                           : DateTimeUtility.GetRFC3339String( item.EndDate ),
            TimeZone = GetTimeZone( item, userEmailAddress, false )
        };

        if ( item.AllDay )
        {
            // The end date goes through the same rules as the start date, so the stored end day is
            // passed on as given and not shifted here.
            appointmentItem.End.Date = GetAllDayDate( item.AllDayEndDateString, item.EndDate, userEmailAddress );
        }
        if ( !string.IsNullOrEmpty( item.RecurranceRule ) )
        {
            // The stored rule is split on CR and LF with empty entries dropped, then X-EWS-ID
            // lines are removed and only RRULE, EXRULE, RDATE and EXDATE lines are passed to
            // Google.
            string[] recurranceString = item.RecurranceRule.Split( new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries );
            recurranceString
                = ICalHelper.RemoveRange( recurranceString, "X-EWS-ID" );


            appointmentItem.Recurrence =
                 ICalHelper
                     .GetItems( recurranceString, new[] {
                                "RRULE",
                                "EXRULE",
                                "RDATE",
                                "EXDATE" }).ToList();

        }


        // force free/busy status
        if ( item.ShowBusy )
        {
            // ShowBusy true exports as opaque and false as transparent; BuildEvent may then force
            // opaque for Busy items.
            appointmentItem.Transparency = "opaque";
        }
        else
        {
            appointmentItem.Transparency = "transparent";
        }
    }

    private string GetAllDayDate( string allDayString, DateTime value, string userEmailAddress )
    {
        // An explicit all-day date string is passed through unchanged, which avoids any time zone
        // shift.
        if ( !string.IsNullOrEmpty( allDayString ) )
        {
            Log.Trace( "GetAllDayDate: using partial date string", allDayString );
            return allDayString;
        }
        // A value at exactly midnight, or a key not found in OlsonMap, is formatted directly as
        // yyyy-MM-dd.
        if ( ( value.TimeOfDay.Ticks == 0 ) ||
                !TimeZoneUtil.OlsonMap.ContainsKey( userEmailAddress ) )
        {
            Log.Trace( "GetAllDayDate: converting to local", value, value.ToString( "yyyy-MM-dd" ) );
            return value.ToString( "yyyy-MM-dd" );
        }

        // Otherwise the time is converted to that zone's Windows time zone before taking the day,
        // so a non-midnight value may move to the neighbouring day.
        TimeZoneDetail tzi = TimeZoneUtil.OlsonMap[userEmailAddress];
        Log.Trace( "GetAllDayDate: non DST date before time change", value, userEmailAddress );
        return DateTimeUtility.ConvertTime( value, tzi.WindowsName )
                              .ToString( "yyyy-MM-dd" );

    }

    private static string GetTimeZone( InternalAppointment item, string userEmailAddress, bool isStart )
    {
        // Single occurrences get no time zone at all; time zones are sent only for recurring
        // series.
        if ( string.IsNullOrEmpty( item.RecurranceRule ) )
        {
            return null;
        }

        string timeZone = null;

        // time zone for start and end may change during the series
        if ( isStart )
        {
            timeZone = item.TzId;
        }
        else
        {
            // The end falls back to the start zone when no separate end zone was stored.
            timeZone = string.IsNullOrEmpty( item.EndTzId ) ? item.TzId : item.EndTzId;
        }

        if ( string.IsNullOrEmpty( timeZone ) ||
             TimeZoneUtil.OlsonMap.ContainsKey( timeZone ) == false )
        {
            // fall back to local timezone
            string localTimeZone = ICalHelper.GetICalItemValue( item.RecurranceRule.Split( new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries ).ToList(), "X-LIC-LOCATION" );
            if ( !string.IsNullOrEmpty( localTimeZone )
                && TimeZoneUtil.OlsonMap.ContainsKey( localTimeZone ) )
            {
                return localTimeZone;
            }

            // default to local mailbox
            return userEmailAddress;
        }

        // With the checks above, a zone that reaches here is always in OlsonMap, so this branch
        // does not change the result.
        if ( !TimeZoneUtil.OlsonMap.ContainsKey( timeZone ) )
        {
            // unknown time zone
            return userEmailAddress;
        }
        return timeZone;

    }




    #endregion

    #region HandleLocation

    private void HandleLocation( Event eventItem )
    {
        // A null location leaves the appointment's existing Location as it was.
        if ( eventItem.Location != null )
        {
            AppointmentResult.Location = eventItem.Location;
        }
    }

    #endregion

    #region PopulateReminders

    private void PopulateReminders( Event eventItem )
    {
        if ( eventItem.Reminders != null )
        {
            // Use of the calendar default is imported as a 10-minute reminder, and no extra
            // reminders are recorded.
            if ( eventItem.Reminders.UseDefault != null
                 && eventItem.Reminders.UseDefault.Value )
            {
                AppointmentResult.Reminder = true;
                AppointmentResult.ReminderTime = 10;
            }
            else if ( eventItem.Reminders.Overrides != null && eventItem.Reminders.Overrides.Count > 0 )
            {
                AppointmentResult.Reminder = true;
                // The first override sets the main reminder time, defaulting to 10 minutes when it
                // has no value; every override, the first included, is also added to
                // ExtraReminders with the same 10-minute default.
                AppointmentResult.ReminderTime = eventItem.Reminders.Overrides[0].Minutes ?? 10;

                foreach ( EventReminder reminder in eventItem.Reminders.Overrides )
                {
                    AppointmentResult.ExtraReminders
                        .Add( new Alarm()
                        {
                            AlarmMinutes = reminder.Minutes ?? 10,
                            AlarmType = reminder.Method
                        } );
                }
            }
        }
    }

    private void PopulateReminders( InternalAppointment item )
    {
        // No reminder, or a ReminderTime of zero or less, leaves Reminders unset, so the event
        // keeps whatever Google applies by default.
        if ( item.Reminder )
        {
            if ( item.ReminderTime > 0 )
            {
                if ( item.ExtraReminders != null && item.ExtraReminders.Count > 0 )
                {
                    appointmentItem.Reminders = new Event.RemindersData()
                    {

                        UseDefault = false,
                        Overrides = item.ExtraReminders.Select( alarm => new EventReminder()
                        {
                            Method = alarm.AlarmType,
                            Minutes = Math.Abs( alarm.AlarmMinutes ) >= 40320 ? 40320 : alarm.AlarmMinutes
                        } ).ToList()
                    };
                }
                else
                {
                    // Without extra reminders only the default is requested; ReminderTime itself
                    // is not sent.
                    appointmentItem.Reminders = new Event.RemindersData()
                    {
                        UseDefault = true
                    };
                }
            }
        }
    }


    #endregion

    #region IsGoogleToGoogleMigration

    private static bool IsGoogleToGoogleMigration( MigrationPlatformImport migrationPlatformImport )
    {
        // The import platform None is what this class treats as a Google-to-Google migration; it
        // decides whether gmail.com attendees and organisers are kept on import.
        return migrationPlatformImport == MigrationPlatformImport.None;
    }

    #endregion

    #endregion


    #endregion
}
