/*
 * Converts calendar events between the Google Calendar API Event model and the internal
 * InternalAppointment model, in both directions. ToInternalAppointment copies simple fields from
 * an Event. It then runs private steps for privacy, location, reminders, dates and recipients, and
 * finally picks an organizer address. ToGoogleEvent starts from an empty Event with an empty
 * attendee list and sets the organizer, dates, reminders, attendees, visibility and color, then
 * returns the mapper that holds the event. Each mapper keeps the configuration it was built with,
 * and the private steps read and write the appointment or event stored on it, so that field must
 * be set before they run. Recipients travel as "email,status" strings, where the digits 0 to 3
 * stand for accepted, declined, needsAction and tentative.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Google;
using Google.Apis.Calendar.v3.Data;
using Google.GData.Client;
using Newtonsoft.Json;
using NLog;
using Who = Google.GData.Extensions.Who;

internal sealed class GoogleAppointmentMapper : IEntryHolder
{
	private Event eventItemField;
	private string gmailIdField;
	private InternalAppointment internalAppointmentField;
	private Configuration m_configuration;

	/// <summary>
	/// Private, so instances only come from ToInternalAppointment and ToGoogleEvent, which set the
	/// configuration used by every instance step.
	/// </summary>
	private GoogleAppointmentMapper(Configuration configuration)
	{
		m_configuration = configuration;
	}

	private static Logger m_log = LogManager.GetLogger("Google.GoogleAppointment");

	/// <summary>
	/// Characters that CheckEmailName removes from organizer display names.
	/// </summary>
	private static readonly char[] m_NoChars = {'.', ',', '[', ']', '<', '>', '\\', '@', ':', ';'};
	public static string ExportTag = "https://hangouts.google.com/calendar";

	public InternalAppointment GetInternalAppointment()
	{
		return this.internalAppointmentField;
	}

	public void SetInternalAppointment(InternalAppointment value)
	{
		this.internalAppointmentField = value;
	}

	public Event GetGoogleEvent()
	{
		return this.eventItemField;
	}

	public void SetGoogleEvent(Event value)
	{
		this.eventItemField = value;
	}

	/// <summary>
	/// The IEntryHolder entry is not backed here: GetEntry returns null and SetEntry discards its
	/// value.
	/// </summary>
	public AbstractEntry GetEntry()
	{
		return null;
	}

	public void SetEntry(AbstractEntry value)
	{
		// nop
	}

	/// <summary>
	/// On the export path the key is the internal appointment Id, set near the end of
	/// ToGoogleEvent.
	/// </summary>
	public string GetKey()
	{
		return this.gmailIdField;
	}

	public void SetKey(string value)
	{
		this.gmailIdField = value;
	}

	/// <summary>
	/// Null or empty gives false. Otherwise the address is tested for the shared-contact group
	/// suffix, ignoring case, and the result marks attendees as resources.
	/// </summary>
	private static bool IsExternalGroupEmail(string emailAddress)
	{
		if (String.IsNullOrEmpty(emailAddress))
		{
			m_log.Debug("No owner was set, giving up.");
			return false;
		}
		return emailAddress.EndsWith(ProviderUserGroup.GoogleSharedContact,
			StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Each recurrence line is followed by a line break. A null or empty list gives an empty
	/// string, which the import side treats as a non-recurring event.
	/// </summary>
	public static string GetRecurrenceText(Event eventItem)
	{
		if (eventItem.Recurrence != null  && eventItem.Recurrence.Count > 0)
		{
			StringBuilder recurrence = new StringBuilder();
			foreach (string r in eventItem.Recurrence)
			{
				recurrence.AppendLine(r);
			}
			return recurrence.ToString();
		}
		return String.Empty;
	}

	/// <summary>
	/// historyId becomes the appointment Id, the Google event Id becomes MessageId, and id is used
	/// as the organizer address only for shared-contact organizers.
	/// </summary>
	public static InternalAppointment ToInternalAppointment(
		Configuration configuration,
		Event eventItem,
		string historyId,
		string owner,
		string calendarName,
		string id,
		string legacyId)
	{
		GoogleAppointmentMapper mapper = new GoogleAppointmentMapper(configuration);
		InternalAppointment appointment
			= new InternalAppointment(configuration, owner);
		appointment.CalendarName = calendarName;
		appointment.UserId = owner;
		appointment.Id = historyId;
		appointment.MessageId = eventItem.Id;
		appointment.LegacyId = legacyId;
		// Only "confirmed" counts as accepted; "tentative", "cancelled" or a null status give
		// false.
		appointment.Accepted = (eventItem.Status == "confirmed");

		mapper.SetInternalAppointment(appointment);

		if (eventItem.Summary != null)
		{
			mapper.GetInternalAppointment().Title = eventItem.Summary;
		}
		if ((eventItem.HangoutLink != null)
			&& configuration.GoogleExportMigrateHangoutLinks)
		{
			mapper.GetInternalAppointment().HangoutLink = eventItem.HangoutLink;
		}

		if (!String.IsNullOrEmpty(eventItem.ICalUID))
		{
			mapper.GetInternalAppointment().CommonId =
				InternalAppointment.GetCommonId(configuration,
					eventItem.ICalUID);
		}

		if (eventItem.Description != null)
		{
			mapper.GetInternalAppointment().TextContent =
				StringUtil.StripHtmlAgility(eventItem.Description);
		}

		// SetToAndCcList must run before the organizer fallback below, because an attendee flagged
		// as organizer sets FromAddress there and then takes precedence.
		mapper.SetPrivateIndicator(eventItem);
		mapper.AddLocation(eventItem);
		mapper.SetReminders(eventItem);
		mapper.SetDates(eventItem);
		mapper.SetToAndCcList(eventItem);

		// Fallback used only when no attendee set FromAddress. If the import platform is not
		// Google Apps and the organizer is a shared-contact group, the caller's id replaces the
		// group address; otherwise the organizer email and any display name are used.
		if (String.IsNullOrEmpty(mapper.GetInternalAppointment().FromAddress)
			&& (eventItem.Organizer != null)
			&& !String.IsNullOrEmpty(eventItem.Organizer.Email))
		{
			if (!IsProviderEmail(configuration.MigrationPlatformImport)
				&& (eventItem.Organizer.Email.EndsWith(ProviderUserGroup
					.GoogleSharedContact)))
			{
				mapper.GetInternalAppointment().FromAddress = id;
			}
			else
			{
				mapper.GetInternalAppointment().FromAddress =
					eventItem.Organizer.Email;
				if (!String.IsNullOrEmpty(
					eventItem.Organizer.DisplayName))
				{
					mapper.GetInternalAppointment().FromName
						= eventItem.Organizer.DisplayName;
				}
			}
		}

		// An owner's appointment with no To or Cc recipients is not flagged as an Exchange
		// meeting.
		if (mapper.GetInternalAppointment().IsOwner
			&& !HasInviteAttendees(mapper.GetInternalAppointment()))
		{
			mapper.GetInternalAppointment().ExchangeIsMeeting = false;
		}
		return mapper.GetInternalAppointment();
	}

	private static bool HasInviteAttendees(InternalAppointment appoiontment)
	{
		return (appoiontment.ToList.Count > 0) || (appoiontment.CcList.Count > 0);
	}

	public static GoogleAppointmentMapper ToGoogleEvent(
		Configuration configuration,
		UserConfiguration userConfiguration,
		InternalAppointment importItem,
		string userEmail,
		string calendarDestinationName,
		bool overrideAccepted,
		Dictionary<string, string> aliasingMap)
	{
		m_log.Debug("ConvertFromInternalAppointment called for: " +
			importItem.Id);

		GoogleAppointmentMapper googleAppointment = new GoogleAppointmentMapper(configuration);
		googleAppointment.SetGoogleEvent(new Event());

		// The source common id becomes the iCal UID unless it is empty or equals the configured
		// prefix value on its own; in those cases a new GUID is used, so every exported event has
		// a UID.
		if (!String.IsNullOrEmpty(importItem.CommonId)
			&& !configuration.AppointmentCommonUidPrefixValue.Equals(
				importItem.CommonId))
		{
			googleAppointment.GetGoogleEvent().ICalUID = importItem.CommonId;
		}
		else
		{
			googleAppointment.GetGoogleEvent().ICalUID = Guid.NewGuid().ToString();
		}
		// The list must exist before SetOrganizer, AddToAndCcList and AddAttendee, which all add
		// to it and check it for duplicates.
		googleAppointment.GetGoogleEvent().Attendees = new List<EventAttendee>();

		googleAppointment.SetOrganizer(importItem, aliasingMap);
		googleAppointment.GetGoogleEvent().Summary
			= importItem.Title + (!String.IsNullOrEmpty(configuration.AppointmentSubjectTag)
				? " " + configuration.AppointmentSubjectTag
				: String.Empty);

		// HTML content wins over text content, and both pass through HTML stripping, so the
		// description is always plain text.
		string content = String.Empty;
		if (!String.IsNullOrEmpty(importItem.HtmlContent))
		{
			content = StringUtil.StripHtmlAgility(importItem.HtmlContent);
		}
		else if (!String.IsNullOrEmpty(importItem.TextContent))
		{
			content = StringUtil.StripHtmlAgility(importItem.TextContent);
		}
		// Puts a blank line before the link. For example "Agenda" becomes "Agenda", newline,
		// newline, "Hangout link: ..." and a closing newline.
		if (!String.IsNullOrEmpty(importItem.HangoutLink))
		{
			if (!content.EndsWith(Environment.NewLine))
			{
				content += Environment.NewLine;
			}
			content += Environment.NewLine;
			content = content + "Hangout link: " + importItem.HangoutLink;
			content += Environment.NewLine;
		}
		googleAppointment.GetGoogleEvent().Description = content;

		googleAppointment.SetDates(importItem, calendarDestinationName);
		googleAppointment.SetReminders(importItem);

		if (!String.IsNullOrEmpty(importItem.Location))
		{
			googleAppointment.GetGoogleEvent().Location = importItem.Location;
		}
		googleAppointment.AddToAndCcList(importItem, aliasingMap);
		AddAttendee(configuration, importItem, userEmail, googleAppointment);

		googleAppointment.SetPrivate(importItem);
		googleAppointment.SetKey(importItem.Id);

		// A positive ColorIndex is mapped through ColorMapper, and a null result leaves the
		// calendar's default color. Otherwise the color comes from the first category name's hash:
		// (hash & 10) + 1 can only be 1, 3, 9 or 11.
		if (configuration.GoogleColoredCategories
			&& (importItem.Categories != null) && (importItem.Categories.Count > 0))
		{
			int index = importItem.Categories[0].ColorIndex;

			if (index > 0)
			{
				string strColor = ColorMapper.GetGoogleColor(index);
				if (strColor != null)
				{
					googleAppointment.GetGoogleEvent().ColorId = strColor;
				}
			}
			else
			{
				googleAppointment.GetGoogleEvent().ColorId
					= ((importItem.Categories[0].Name.GetHashCode()
						& 10) + 1).ToString();
			}
		}

		// Replaces any extended properties with a single private entry that holds the source item
		// Id.
		googleAppointment.GetGoogleEvent().ExtendedProperties
			= new Event.ExtendedPropertiesData
			{
				Private__ = new Dictionary<string, string>
				{
					{"MigrationWizPstId", importItem.Id}
				}
			};

		// Serializing the whole event costs time, so it only happens when debug logging is on.
		if (m_log.IsDebugEnabled)
		{
			m_log.Debug(
				"Google Event:",
				JsonConvert.SerializeObject(
					googleAppointment.GetGoogleEvent()));
		}
		return googleAppointment;
	}

	/// <summary>
	/// owner is the destination user's email. When it is null, the address is derived from
	/// calItem.UserId for the export direction. The method adds nothing if the address is already
	/// an attendee (exact, case-sensitive match), if the owner is a shared-contact group that is
	/// already the organizer, or if CheckDefaultRecipient rejects it.
	/// </summary>
	private static void AddAttendee(
		Configuration configuration,
		InternalAppointment calItem,
		string owner,
		GoogleAppointmentMapper googleItem)
	{
		string sourceAddress = owner ?? GoogleAddressUtil.GetEmail(calItem.UserId, configuration, mireza.Migration.Core.Enums.Direction.Export);

		if (googleItem.GetGoogleEvent().Attendees.Any(e => e.Email == sourceAddress))
		{
			return;
		}

		if (!String.IsNullOrEmpty(owner) && owner.EndsWith(ProviderUserGroup.GoogleSharedContact)
			&& !String.IsNullOrEmpty(googleItem.GetGoogleEvent().Organizer?.Email)
			&& String.Equals(googleItem.GetGoogleEvent().Organizer.Email, owner))
		{
			return;
		}

		if (owner != null)
		{
			// The URL-decoded form is checked, but the address is added as given.
			if (!calItem.CheckDefaultRecipient(System.Web.HttpUtility.UrlDecode(sourceAddress)))
			{
				googleItem.GetGoogleEvent().Attendees.Add(new EventAttendee
				{
					Email = sourceAddress,
					ResponseStatus = "accepted",
					Resource = IsExternalGroupEmail(sourceAddress)
				});
			}
		}
		else
		{
			if (!calItem.CheckDefaultRecipient(sourceAddress))
			{
				googleItem.GetGoogleEvent().Attendees.Add(new EventAttendee
				{
					Email = sourceAddress,
					ResponseStatus = "accepted",
					Resource = false
				});
			}
		}
	}

	/// <summary>
	/// Builds a GData Who entry with the organizer relation; with ForceAppointmentAcceptance it
	/// also carries an accepted attendee status.
	/// </summary>
	private static Who CreateContactOwner(
		Configuration configuration,
		string email)
	{
		Who contactOwner = new Who();
		contactOwner.Email = email;
		contactOwner.Rel = "http://schemas.google.com/g/2005#event.organizer";
		if (configuration.ForceAppointmentAcceptance)
		{
			contactOwner.Attendee_Status = new Who.AttendeeStatus();
			contactOwner.Attendee_Status.Value =
				"http://schemas.google.com/g/2005#event.accepted";
		}
		return contactOwner;
	}

	/// <summary>
	/// Returns false when FromAddress ends with any configured internal domain (trimmed,
	/// case-insensitive). It returns true otherwise, including when FromAddress is empty or no
	/// domains are configured.
	/// </summary>
	private static bool ExternalEmail(Configuration configuration,
		InternalAppointment appointment)
	{
		if (!String.IsNullOrEmpty(appointment.FromAddress)
			&& (configuration.InternalAppointmentDomains != null)
			&& (configuration.InternalAppointmentDomains.Count > 0))
		{
			foreach (string emailDomain in configuration.InternalAppointmentDomains)
			{
				if (appointment.FromAddress.EndsWith(
					emailDomain.Trim(),
					StringComparison.InvariantCultureIgnoreCase))
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// A shared-contact group address is replaced through aliasingMap; with no alias the event gets
	/// no organizer at all. Other addresses go through domain replacement. A valid result becomes
	/// the organizer, and unless it is still a group address it is also added as an accepted
	/// attendee when not already present (ignoring case).
	/// </summary>
	private void SetOrganizer(InternalAppointment appointment, Dictionary<string, string> aliasingMap)
	{
		if (String.IsNullOrEmpty(appointment.FromAddress))
		{
			return;
		}
		string emailAddress = appointment.FromAddress;

		if (emailAddress.EndsWith(ProviderUserGroup.GoogleSharedContact))
		{
			if (aliasingMap.ContainsKey(emailAddress))
			{
				m_log.Trace("WARNING: Migrating App Group Event, adding internal alias user: "
					+ emailAddress + " => ");
				emailAddress = aliasingMap[emailAddress];
			}
			else
			{
				m_log.Trace("WARNING: Not Migrating App Group Event, missing internal alias user: "
					+ emailAddress + " This happens when a Group is migrated and its alias internal user is not in your export."
					+ " Did you include all your users in the -agm (and -b) option?");
				return;
			}
		} else
		{
			DomainReplacer.ReplaceDomainAddreses(ref emailAddress,
				DomainReplacementType.Email, m_configuration,
				null);
		}

		if (StringUtil.IsValidEmail(emailAddress))
		{
			GetGoogleEvent().Organizer = new Event.OrganizerData()
			{
				Email = emailAddress,
				DisplayName = string.IsNullOrEmpty(appointment.FromName) ? null : CheckEmailName(appointment)
			};

			if (!emailAddress.EndsWith(ProviderUserGroup.GoogleSharedContact))
			{
				if (!GetGoogleEvent().Attendees.Any(e => emailAddress.Equals(e.Email, StringComparison.OrdinalIgnoreCase)))
				{
					GetGoogleEvent().Attendees.Add(new EventAttendee
					{
						Email = emailAddress,
						ResponseStatus = "accepted",
						Resource = IsExternalGroupEmail(emailAddress)
					});
				}
			}
		}
	}

	/// <summary>
	/// For example "Smith, John [HQ]" becomes "Smith John HQ".
	/// </summary>
	private static string CheckEmailName(InternalAppointment appointment)
	{
		return StringExtensions.ReplaceAll(appointment.FromName, m_NoChars, String.Empty);
	}

	/// <summary>
	/// Skips null or invalid addresses, and skips group addresses unless the import platform is
	/// Google Apps. The attendee flagged as organizer sets FromAddress and FromName and is not
	/// listed. All others are lowercased, given a status digit and added to To; none go to Cc.
	/// </summary>
	private void SetToAndCcList(Event eventItem)
	{
		if ((eventItem.Attendees != null) && (eventItem.Attendees.Count > 0))
		{
			foreach (EventAttendee recipient in eventItem.Attendees)
			{
				if ((recipient.Email != null) && StringUtil.IsValidEmail(recipient.Email))
				{
					if(GoogleAppointmentMapper.IsProviderEmail(this.m_configuration.MigrationPlatformImport) || !recipient.Email.EndsWith(ProviderUserGroup.GoogleSharedContact))
					{
						string email = recipient.Email.ToLowerInvariant();
						if ((recipient.Organizer != null) && recipient.Organizer.Value)
						{
							this.internalAppointmentField.FromAddress = email;
							if (String.IsNullOrEmpty(recipient.DisplayName))
							{
								continue;
							}
							this.internalAppointmentField.FromName = recipient.DisplayName;
							continue;
						}
						if (recipient.ResponseStatus != null)
						{
							if ("accepted".Equals(recipient.ResponseStatus))
							{
								email = email + ",0";
							}
							else if ("declined".Equals(recipient.ResponseStatus))
							{
								email = email + ",1";
							}
							else if ("needsAction".Equals(recipient.ResponseStatus))
							{
								email = email + ",2";
							}
							else if ("tentative".Equals(recipient.ResponseStatus))
							{
								email = email + ",3";
							}
						}
						else
						{
							email = email + ",2";
						}
						this.internalAppointmentField.AddTo(email);
					}
				}
			}
		}
	}

	private void AddAttendee(string email, Dictionary<string, string> aliasingMap)
	{
		string address = email;
		string responseStatus = this.m_configuration.ForceAppointmentAcceptance ? "accepted" : "needsAction";
		if (String.IsNullOrEmpty(address))
		{
			return;
		}
		int i = address.LastIndexOfAny(new[] {',', ':'});
		if (i > -1)
		{
			if (i < (address.Length - 1))
			{
				responseStatus = this.m_configuration.ForceAppointmentAcceptance ? "accepted" : ConvertResponseStatus(address.Substring(i + 1));
			}
			address = address.Substring(0, i);
		}
		if (address.EndsWith(ProviderUserGroup.GoogleSharedContact))
		{
			if (aliasingMap.ContainsKey(address))
			{
				m_log.Trace("WARNING: Not Migrating App Group Event, missing internal alias user: " + address + " => ");
				address = aliasingMap[address];
			}
			else
			{
				m_log.Trace("WARNING: Not Migrating App Group Event, missing internal alias user: " + address + " This happens when a Group is migrated and its alias internal user is not in your export.  Did you include all your users in the -agm (and -b) option?");
				return;
			}
		} else {
			DomainReplacer.ReplaceDomainAddreses(ref address,
				DomainReplacementType.Email, this.m_configuration,
				null);
		}
		if (this.IsValidEmail(address) && !GetGoogleEvent().Attendees.Any(e => address.Equals(e.Email, StringComparison.OrdinalIgnoreCase)))
		{
			GetGoogleEvent().Attendees.Add(new EventAttendee
			{
				Email = address,
				ResponseStatus = responseStatus,
				Resource = IsExternalGroupEmail(address)
			});
		}
	}

	/// <summary>
	/// Adding stops once the event has MaxAppointmentAttendees - 1 attendees; with a maximum of 50,
	/// at most 49 are reached here. The owner added later by the static AddAttendee is not counted
	/// against this limit.
	/// </summary>
	private void AddToAndCcList(
		InternalAppointment appointment,
		Dictionary<string, string> aliasingMap)
	{
		List<string> recipientsList = appointment.ToList;
		recipientsList.AddRange(appointment.ResourceList);
		recipientsList.AddRange(appointment.CcList);
		foreach (string recipient in recipientsList)
		{
			if (GetGoogleEvent().Attendees.Count
				< m_configuration.MaxAppointmentAttendees - 1)
			{
				AddAttendee(recipient, aliasingMap);
			}
		}
	}

	/// <summary>
	/// False for empty or malformed addresses and for addresses already on the event (ignoring
	/// case), so each attendee appears once.
	/// </summary>
	private bool IsValidEmail(string email)
	{
		if (String.IsNullOrEmpty(email) || !StringUtil.IsValidEmail(email))
		{
			return false;
		}
		if (GetGoogleEvent().Attendees.FirstOrDefault(e => email.Equals(e.Email, StringComparison.OrdinalIgnoreCase)) != null)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// 0 to 3 map to the matching Google status, any other integer gives "accepted", and
	/// non-numeric text gives "needsAction".
	/// </summary>
	private static string ConvertResponseStatus(string str)
	{
		int value = 2;
		if (Int32.TryParse(str, out value))
		{
			switch (value)
			{
				case 0:
					return "accepted";
				case 1:
					return "declined";
				case 2:
					return "needsAction";
				case 3:
					return "tentative";
				default:
					return "accepted";
			}
		}
		return "needsAction";
	}

	/// <summary>
	/// Only "private" sets the flag; "confidential", "public" or no visibility give false.
	/// </summary>
	private void SetPrivateIndicator(Event eventItem)
	{
		GetInternalAppointment().Private = ("private".Equals(eventItem.Visibility));
	}

	/// <summary>
	/// A configured privacy setting overrides the item, and any other setting falls back to the
	/// appointment's own Private flag.
	/// </summary>
	private void SetPrivate(InternalAppointment appointment)
	{
		switch (m_configuration.AppointmentPrivacy)
		{
			case AppointmentPrivacy.PublicDomain:
				GetGoogleEvent().Visibility = "default";
				break;
			case AppointmentPrivacy.Confidential:
				GetGoogleEvent().Visibility = "confidential";
				break;
			case AppointmentPrivacy.Private:
				GetGoogleEvent().Visibility = "private";
				break;
			default:
				{
					if (appointment.Private)
					{
						GetGoogleEvent().Visibility = "private";
					}
					else
					{
						GetGoogleEvent().Visibility = "default";
					}
					break;
				}
		}
	}

	/// <summary>
	/// A Start.Date value marks the event as all-day. A known time zone also gets its Windows name
	/// through OlsonMap. Missing or "opaque" transparency means busy; anything else means free.
	/// </summary>
	private void SetDates(Event eventItem)
	{
		GetInternalAppointment().RecurranceRule =
			GetRecurrenceText(eventItem);
		GetInternalAppointment().StartDate =
			GoogleAppointmentDateParser.ParseStartDate(eventItem);
		GetInternalAppointment().TzId =
			eventItem.Start.TimeZone ?? string.Empty;
		GetInternalAppointment().EndDate =
			GoogleAppointmentDateParser.ParseEndDate(eventItem);
		GetInternalAppointment().EndTzId =
			eventItem.End.TimeZone ?? string.Empty;
		GetInternalAppointment().AllDay =
			!string.IsNullOrEmpty(eventItem.Start.Date);

		if (!String.IsNullOrEmpty(GetInternalAppointment().TzId))
		{
			if (TimeZoneUtil.OlsonMap.ContainsKey(
				GetInternalAppointment().TzId))
			{
				GetInternalAppointment().WindowsTzId =
					TimeZoneUtil.OlsonMap[
						GetInternalAppointment().TzId].WindowsName;
			}
		}

		if (string.IsNullOrEmpty(eventItem.Transparency) 
			|| "opaque".Equals(eventItem.Transparency))
		{
			GetInternalAppointment().ShowBusy = true;
			GetInternalAppointment().FreeBusyType = FreeBusyType.Busy;
		}
		else
		{
			GetInternalAppointment().ShowBusy = false;
			GetInternalAppointment().FreeBusyType = FreeBusyType.Free;
		}
	}

	/// <summary>
	/// All-day events send only a date and leave DateTimeRaw null. Recurrence text is split into
	/// lines, the VTIMEZONE block is removed, and only RRULE, EXDATE, RDATE and EXRULE lines are
	/// kept.
	/// </summary>
	private void SetDates(
		InternalAppointment appointment, string timeZoneId)
	{
		GetGoogleEvent().Start = new EventDateTime
		{
			DateTimeRaw = appointment.AllDay ? null
				: DateTimeUtility.GetRFC3339String(appointment.StartDate),
			TimeZone = GetTimeZoneId(
				appointment, timeZoneId, true)
		};
		if (appointment.AllDay)
		{
			GetGoogleEvent().Start.Date
				= GetAllDayDateTime(
					appointment.StartDate, timeZoneId);
		}

		GetGoogleEvent().End = new EventDateTime
		{
			DateTimeRaw = appointment.AllDay ? null
				: DateTimeUtility.GetRFC3339String(appointment.EndDate),
			TimeZone = GetTimeZoneId(
				appointment, timeZoneId, false)
		};
		if (appointment.AllDay)
		{
			GetGoogleEvent().End.Date = GetAllDayDateTime(
				appointment.EndDate, timeZoneId);
		}

		if (!String.IsNullOrEmpty(appointment.RecurranceRule))
		{
			string[] recurrenceRule = appointment.RecurranceRule.Split(
				new[] {'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
			recurrenceRule = ICalHelper.RemoveRange(recurrenceRule, "BEGIN:VTIMEZONE");
			GetGoogleEvent().Recurrence = ICalHelper.GetItems(recurrenceRule,
				new[] { "RRULE", "EXDATE", "RDATE", "EXRULE" });
		}

		if (appointment.ShowBusy)
		{
			GetGoogleEvent().Transparency = "opaque";
		}
		else
		{
			GetGoogleEvent().Transparency = "transparent";
		}
	}

	/// <summary>
	/// A value at midnight, or a zone not found in OlsonMap, is formatted as its own date.
	/// Otherwise it is converted to the zone's Windows name first, which can move it to another
	/// day.
	/// </summary>
	private string GetAllDayDateTime(DateTime rule, string windowsTimeZoneId)
	{
		if (rule.TimeOfDay.Ticks == 0 ||
			!TimeZoneUtil.OlsonMap.ContainsKey(windowsTimeZoneId))
		{
			return rule.ToString("yyyy-MM-dd");
		}
		TimeZoneDetail tzDetails = TimeZoneUtil.OlsonMap[windowsTimeZoneId];
		DateTime destDateTime = DateTimeUtility.ConvertTime(
			rule,
			tzDetails.WindowsName);
		return destDateTime.ToString("yyyy-MM-dd");
	}

	/// <summary>
	/// Non-recurring events get no zone (null). Start uses TzId, and end uses EndTzId or else TzId.
	/// If that zone is unknown, the CALSCALE value from the rule is used when OlsonMap knows it,
	/// else the passed-in fallback.
	/// </summary>
	private static string GetTimeZoneId(
		InternalAppointment appointment,
		string windowsTimeZoneId,
		bool start)
	{
		if (String.IsNullOrEmpty(appointment.RecurranceRule))
		{
			return null;
		}
		string recurranceTimeZone;
		if (start)
		{
			recurranceTimeZone = appointment.TzId;
		}
		else
		{
			recurranceTimeZone = String.IsNullOrEmpty(appointment.EndTzId)
				? appointment.TzId : appointment.EndTzId;
		}
		if (String.IsNullOrEmpty(recurranceTimeZone) ||
			!TimeZoneUtil.OlsonMap.ContainsKey(recurranceTimeZone))
		{
			string[] recurrenceRule = appointment.RecurranceRule.Split(
				new[] {'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
			string tzId = ICalHelper.GetICalItemValue(
				recurrenceRule, "CALSCALE");
			if (!String.IsNullOrEmpty(tzId) &&
				TimeZoneUtil.OlsonMap.ContainsKey(tzId))
			{
				return tzId;
			}
			return windowsTimeZoneId;
		}
		return TimeZoneUtil.OlsonMap.ContainsKey(recurranceTimeZone)
			? recurranceTimeZone : windowsTimeZoneId;
	}

	private void AddLocation(Event eventItem)
	{
		if (eventItem.Location != null)
		{
			GetInternalAppointment().Location = eventItem.Location;
		}
	}

	/// <summary>
	/// UseDefault true gives a 10-minute reminder and ignores any overrides. Otherwise the first
	/// override sets ReminderTime, each override is copied to ExtraReminders, and missing minutes
	/// default to 10.
	/// </summary>
	private void SetReminders(Event eventItem)
	{
		if (eventItem.Reminders != null)
		{
			if (eventItem.Reminders.UseDefault.HasValue)
			{
				if (eventItem.Reminders.UseDefault.Value)
				{
					GetInternalAppointment().Reminder = true;
					GetInternalAppointment().ReminderTime = 10;
					return;
				}
			}
			if ((eventItem.Reminders.Overrides != null)
				&& (eventItem.Reminders.Overrides.Count > 0))
			{
				GetInternalAppointment().Reminder = true;
				GetInternalAppointment().ReminderTime =
					(eventItem.Reminders.Overrides[0].Minutes ?? 10);

				foreach (var googleAlarm in eventItem.Reminders.Overrides)
				{
					GetInternalAppointment().ExtraReminders.Add(new Alarm
					{
						AlarmMinutes = (googleAlarm.Minutes ?? 10),
						AlarmType = googleAlarm.Method
					});
				}
			}
		}
	}

	/// <summary>
	/// Nothing is set unless a reminder is on with a positive time. Extra reminders become
	/// overrides, and any whose absolute value is at least 40320 minutes is sent as 40320 (for
	/// example -50000 becomes 40320). With no extras the calendar default is used, and ReminderTime
	/// itself is not sent.
	/// </summary>
	private void SetReminders(InternalAppointment appointment)
	{
		if (appointment.Reminder && appointment.ReminderTime > 0)
		{
			if (appointment.ExtraReminders != null 
				&& appointment.ExtraReminders.Count > 0)
			{
				GetGoogleEvent().Reminders = new Event.RemindersData
				{
					UseDefault = false,
					Overrides = appointment.ExtraReminders.Select(googleAlarm => new EventReminder
					{
						Method = googleAlarm.AlarmType,
						Minutes = (Math.Abs(googleAlarm.AlarmMinutes) >= 40320) ? 40320 : googleAlarm.AlarmMinutes
					}).ToList()
				};
			} else
			{
				GetGoogleEvent().Reminders = new Event.RemindersData
				{
					UseDefault = true
				};
			}
		}
	}

	/// <summary>
	/// True only for the Google Apps import platform.
	/// </summary>
	private static bool IsProviderEmail(
		MigrationPlatformImport platformRecurrence)
	{
		return platformRecurrence.Equals(MigrationPlatformImport.GoogleApps);
	}
}
