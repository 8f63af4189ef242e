/*
 * Converts calendar appointments in both directions between the Exchange library's Appointment
 * type and the migration's InternalAppointment model. ConvertToInternal reads an exported
 * Appointment: MAPI extended properties, organizer, body, time zone, attendees, free/busy and
 * categories, with any recurrence encoded as an iCalendar text block. ExpandRecurrences turns an
 * InternalAppointment back into one or more ExchangeAppointment wrappers. For each one it calls
 * CreateExchangeAppointment, which builds a new Appointment with extended properties, sender data,
 * body, reminder and attendees. FormatAttendee and AddAttendee both carry response state as a
 * numeric code on the address string: 0 accepted, 1 declined, 3 tentative.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using Independentsoft.Exchange;
using NLog;
using Sensitivity = Independentsoft.Exchange.Sensitivity;

/// <summary>
/// Import message holding one Exchange Appointment; the appointment is only attached after
/// construction through SetAppointment, so GetAppointment returns null until then.
/// </summary>
internal sealed class ExchangeAppointment : AttachmentImportMessage
{
	private static readonly Logger Log = NLog.LogManager.GetLogger("ExchangeAppointment");

	private Independentsoft.Exchange.Appointment appointment;

	#region Constructors and Destructors

	public ExchangeAppointment(string id, int messageSize) : base(id, messageSize)
	{
	}

	#endregion

	#region Methods

	public Independentsoft.Exchange.Appointment GetAppointment()
	{
		return appointment;
	}

	public void SetAppointment(Appointment value)
	{
		appointment = value;
	}

	/// <summary>
	/// Joins the raw item id and the suffix with no separator, e.g. id "AB" and suffix "_x" give
	/// "AB_x".
	/// </summary>
	public static string FormatItemId(ItemId itemId, string suffix)
	{
		return $"{itemId.Id}{suffix}";
	}

	public static InternalAppointment ConvertToInternal(Configuration configuration, Appointment source,
		ExchangeService service, CategoryManager categoryManager, string idSuffix)
	{
		// The same suffix is also given to InternalAppointment, and the id is only set when the
		// source has an ItemId, so an unsaved item keeps the default id.
		var result = new InternalAppointment(configuration, idSuffix);

		if (source.ItemId != null)
		{
			result.Id = FormatItemId(source.ItemId, idSuffix);
		}

		result.CommonId = InternalAppointment.GetCommonId(configuration, source.Uid);
		// State is a bit set: bit 1 marks a meeting and bit 2 marks an appointment received from
		// someone else. For example, State 3 gives meeting true, owner false;
		// CreateExchangeAppointment rebuilds the same 3 from these two flags.
		result.ExchangeIsMeeting = (source.State & 1) == 1;
		result.IsOwner = (source.State & 2) != 2;

		// Raw MAPI values are copied as strings so CreateExchangeAppointment can write them back
		// unchanged; an absent property leaves the field empty, and the import side then
		// substitutes the current UTC time or flag value 1.
		var deliveryTime = source.ExtendedProperties[MapiPropertyTag.PR_MESSAGE_DELIVERY_TIME];
		if (deliveryTime != null)
		{
			result.ExchangeMessageDeliveryTime = deliveryTime.Value;
		}

		var submitTime = source.ExtendedProperties[MapiPropertyTag.PR_CLIENT_SUBMIT_TIME];
		if (submitTime != null)
		{
			result.ExchangeClientSubmitTime = submitTime.Value;
		}

		var messageFlags = source.ExtendedProperties[MapiPropertyTag.PR_MESSAGE_FLAGS];
		if (messageFlags != null)
		{
			result.ExchangeMessageFlags = messageFlags.Value;
		}

		var globalObjectId = source.ExtendedProperties[MapiPropertyDefinitions.PropertyId35];
		if (globalObjectId != null)
		{
			result.ExchangeCleanGlobalObjectId = globalObjectId.Value;
		}

		var invitesSent = source.ExtendedProperties[MapiPropertyDefinitions.PropertyId33321];
		// The value is only taken when it parses as a boolean; anything else leaves
		// ExchangeIsInvitesSent at its default.
		if (invitesSent != null && Boolean.TryParse(invitesSent.Value, out var isInvitesSent))
		{
			result.ExchangeIsInvitesSent = isInvitesSent;
		}

		// An empty subject falls back to the item's ToString text so the title is never left empty
		// by this method.
		result.Title = !string.IsNullOrEmpty(source.Subject) ? source.Subject : source.ToString();
		// Without an organizer address both sender fields become empty strings, which makes
		// CreateExchangeAppointment skip all sender properties.
		if (source.Organizer != null && !string.IsNullOrEmpty(source.Organizer.EmailAddress))
		{
			result.FromAddress = source.Organizer.EmailAddress;
			result.FromName = string.IsNullOrEmpty(source.Organizer.Name) ? result.FromAddress : source.Organizer.Name;
		}
		else
		{
			result.FromName = string.Empty;
			result.FromAddress = string.Empty;
		}

		if (!string.IsNullOrEmpty(source.Location))
		{
			result.Location = source.Location;
		}

		// Body text goes to HtmlContent or TextContent by its declared type; the separate plain
		// and HTML body properties then fill only whichever side is still empty.
		if (source.Body != null)
		{
			if (source.Body.Type.Equals(BodyType.Html))
			{
				result.HtmlContent = source.Body.Text;
			}
			else
			{
				result.TextContent = source.Body.Text;
			}
		}

		if (string.IsNullOrEmpty(result.TextContent) && !string.IsNullOrEmpty(source.BodyPlainText))
		{
			result.TextContent = source.BodyPlainText;
		}

		if (string.IsNullOrEmpty(result.HtmlContent) && !string.IsNullOrEmpty(source.BodyHtmlText))
		{
			result.HtmlContent = source.BodyHtmlText;
		}

		result.StartDate = source.StartTime;
		result.EndDate = source.EndTime;
		// MinValue marks "no local time computed"; the recurrence block below tests for it and
		// falls back to the stored start and end.
		var localStart = DateTime.MinValue;
		var localEnd = DateTime.MinValue;

		// Newer EWS exports carry a start time zone id, which is used for both the Windows id and,
		// through WindowsMap, the mapped TzId. The end is converted with the end zone when one is
		// given, otherwise with the start zone.
		if (PlatformVersionHelper.IsExchangeWSExportVersionNewerThan2007(configuration.MigrationPlatform))
		{
			if (source.StartTimeZone != null && !string.IsNullOrEmpty(source.StartTimeZone.Id))
			{
				result.WindowsTzId = source.StartTimeZone.Id;
				if (TimeZoneUtil.WindowsMap.ContainsKey(result.WindowsTzId))
				{
					result.TzId = TimeZoneUtil.WindowsMap[result.WindowsTzId];
				}

				localStart = DateTimeUtility.ConvertTime(result.StartDate, source.StartTimeZone.Id);
				localEnd = DateTimeUtility.ConvertTime(result.EndDate,
					source.EndTimeZone != null && !string.IsNullOrEmpty(source.EndTimeZone.Id)
						? source.EndTimeZone.Id
						: source.StartTimeZone.Id);
				if (source.IsAllDayEvent)
				{
					// All-day bounds are also kept as local calendar days in yyyyMMdd form, taken
					// after conversion to the meeting's own zone.
					result.AllDayStartDateString = localStart.ToString("yyyyMMdd");
					result.AllDayEndDateString = localEnd.ToString("yyyyMMdd");
					Log.Trace("allday_start={0}, allday_end={1}", result.AllDayStartDateString,
						result.AllDayEndDateString);
				}
			}
		}
		else if (configuration.MigrationPlatform == MigrationPlatformExport.ExchangeFilesystemLegacy)
		{
			// This block only writes debug output; any exception from reading the zone properties
			// is swallowed so logging never stops the conversion.
			try
			{
				if (source.MeetingTimeZone != null)
				{
					Log.Debug("meetingTimeZone_name={0}", source.MeetingTimeZone.Name);
				}

				if (source.TimeZone != null)
				{
					Log.Debug("timezone={0}", source.TimeZone);
				}

				if (source.StartTimeZone != null)
				{
					Log.Debug("starttimezone_id={0}", source.StartTimeZone.Id);
				}
			}
			catch
			{
			}

			// Legacy exports try zones in this order: MeetingTimeZone name, then StartTimeZone id,
			// then the free-text TimeZone string.
			if (source.MeetingTimeZone != null && !string.IsNullOrEmpty(source.MeetingTimeZone.Name))
			{
				result.WindowsTzId = source.MeetingTimeZone.Name;
				if (TimeZoneUtil.WindowsMap.ContainsKey(result.WindowsTzId))
				{
					result.TzId = TimeZoneUtil.WindowsMap[result.WindowsTzId];
				}

				localStart = DateTimeUtility.ConvertTime(result.StartDate, source.MeetingTimeZone.Name);
				localEnd = DateTimeUtility.ConvertTime(result.EndDate, source.MeetingTimeZone.Name);
			}
			else
			{
				try
				{
					if (source.StartTimeZone != null && !string.IsNullOrEmpty(source.StartTimeZone.Id))
					{
						result.WindowsTzId = source.StartTimeZone.Id;
						if (TimeZoneUtil.WindowsMap.ContainsKey(result.WindowsTzId))
						{
							result.TzId = TimeZoneUtil.WindowsMap[result.WindowsTzId];
						}

						localStart = DateTimeUtility.ConvertTime(result.StartDate, source.StartTimeZone.Id);
						localEnd = DateTimeUtility.ConvertTime(result.EndDate, source.StartTimeZone.Id);
					}
					else if (source.TimeZone != null && !string.IsNullOrEmpty(source.TimeZone))
					{
						// The TimeZone text is used directly if it is already a Windows id,
						// otherwise it is looked up as a display name. If neither works, the
						// configured default is used, translated through the Olson details'
						// display names when it is not itself a Windows id.
						string windowsTimeZoneId = null;
						if (TimeZoneUtil.WindowsMap.ContainsKey(source.TimeZone))
						{
							windowsTimeZoneId = source.TimeZone;
						}
						else
						{
							windowsTimeZoneId = TimeZoneUtil.WindowsIdFromDisplay(source.TimeZone);
						}

						if (windowsTimeZoneId == null)
						{
							windowsTimeZoneId = configuration.Exchange2007WsExportTimeZone;
							if (!TimeZoneUtil.WindowsMap.ContainsKey(windowsTimeZoneId))
							{
								var timeZoneDetail = TimeZoneUtil.OlsonMap.Values.FirstOrDefault(detail =>
									detail.WindowsDisplayName.Equals(windowsTimeZoneId));
								if (timeZoneDetail != null)
								{
									windowsTimeZoneId = timeZoneDetail.WindowsName;
								}
							}
						}

						result.WindowsTzId = windowsTimeZoneId;
						if (TimeZoneUtil.WindowsMap.ContainsKey(result.WindowsTzId))
						{
							result.TzId = TimeZoneUtil.WindowsMap[result.WindowsTzId];
						}

						localStart = DateTimeUtility.ConvertTime(result.StartDate, windowsTimeZoneId);
						localEnd = DateTimeUtility.ConvertTime(result.EndDate, windowsTimeZoneId);
					}
				}
				catch (Exception exception)
				{
					// A failed fallback only logs; WindowsTzId may then be unset and localStart
					// stays MinValue.
					Log.Debug("fallback_failed_{0}", exception.Message);
				}
			}
		}

		result.AllDay = source.IsAllDayEvent;
		result.Private = source.Sensitivity == Sensitivity.Private ||
		                 "IPM.Appointment.Protected".Equals(source.ItemClass);
		// Accepted, Organizer, Tentative and Unknown all count as accepted; every other response,
		// such as Declined or NoResponseReceived, gives false.
		if (source.MyResponse == ResponseType.Accepted || source.MyResponse == ResponseType.Organizer ||
		    source.MyResponse == ResponseType.Tentative || source.MyResponse == ResponseType.Unknown)
		{
			result.Accepted = true;
		}
		else
		{
			result.Accepted = false;
		}

		if (categoryManager != null && source.Categories != null)
		{
			// A category known to the category manager also gets its colour index; unknown names
			// are kept with the default colour.
			result.Categories = source.Categories.Select(category => !categoryManager.GetCategories().ContainsKey(category)
					? new ColoredCategory {Name = category}
					: new ColoredCategory {Name = category, ColorIndex = (int) categoryManager.GetCategories()[category].Color})
				.ToList();
		}

		if (source.ReminderIsSet)
		{
			result.Reminder = true;
			result.ReminderTime = source.ReminderMinutesBeforeStart;
		}

		// Resources are added only when they pass IsImportableResource, while required and
		// optional attendees are only filtered for an empty formatted address.
		foreach (var resource in source.Resources)
		{
			var resourceAddress = FormatAttendee(resource);
			if (!string.IsNullOrEmpty(resourceAddress) && IsImportableResource(configuration, resource, service))
			{
				result.AddResource(resourceAddress);
			}
		}

		foreach (var requiredAttendee in source.RequiredAttendees)
		{
			var toAddress = FormatAttendee(requiredAttendee);
			if (!string.IsNullOrEmpty(toAddress))
			{
				result.AddTo(toAddress);
			}
		}

		foreach (var optionalAttendee in source.OptionalAttendees)
		{
			var ccAddress = FormatAttendee(optionalAttendee);
			if (!string.IsNullOrEmpty(ccAddress))
			{
				result.AddCc(ccAddress);
			}
		}

		var busyStatus = source.BusyStatus;
		// ShowBusy is false only for Free and WorkingElsewhere; any status not listed here leaves
		// both FreeBusyType and ShowBusy unset.
		switch (busyStatus)
		{
			case BusyStatus.Busy:
				result.FreeBusyType = FreeBusyType.Busy;
				result.ShowBusy = true;
				break;
			case BusyStatus.Free:
				result.FreeBusyType = FreeBusyType.Free;
				result.ShowBusy = false;
				break;
			case BusyStatus.OutOfOffice:
				result.FreeBusyType = FreeBusyType.OutOfOffice;
				result.ShowBusy = true;
				break;
			case BusyStatus.Tentative:
				result.FreeBusyType = FreeBusyType.Tentative;
				result.ShowBusy = true;
				break;
			case BusyStatus.WorkingElsewhere:
				result.FreeBusyType = FreeBusyType.WorkingElsewhere;
				result.ShowBusy = false;
				break;
		}

		if (source.Recurrence != null && source.Recurrence.Pattern != null)
		{
			var hasRule = false;
			if (localStart == DateTime.MinValue)
			{
				localStart = result.StartDate;
			}

			if (localEnd == DateTime.MinValue)
			{
				localEnd = result.EndDate;
			}

			Log.Debug("WindowsTzId={0}", result.WindowsTzId);
			// The iCalendar text is the start and end block, then RRULE, then the optional range,
			// modified and deleted occurrence lines. Local times from the time zone step are used
			// when they were computed.
			var startEnd = ICalHelper.BuildICalStartEnd(localStart, localEnd, result.AllDay, result.WindowsTzId);
			var builder = new StringBuilder();
			builder.Append(startEnd);
			var rule = string.Format("RRULE:{0}",
				ExchangeICalHelper.BuildICalFromRecurrece(source.Recurrence.Pattern));

			// The RRULE, range and exception lines are only stored when hasRule is set, so without
			// it RecurranceRule keeps its default.
			if (rule != null)
			{
				builder.Append(rule);
				var range = ExchangeICalHelper.BuildRecurrenceRange(source.Recurrence.Range, configuration, source.StartTime,
					source.IsAllDayEvent);
				if (range != null)
				{
					builder.AppendLine(range);
				}

				hasRule = true;
			}

			if (hasRule && source.ModifiedOccurrences != null && source.ModifiedOccurrences.Count > 0)
			{
				builder.AppendLine(ExchangeICalHelper.GetModifiedRange(source));
			}

			if (hasRule && source.DeletedOccurrences != null && source.DeletedOccurrences.Count > 0)
			{
				builder.AppendLine(ExchangeICalHelper.GetDeletedRange(source));
			}

			if (hasRule)
			{
				result.RecurranceRule = builder.ToString();
				Log.Debug("buildICal_{0}", result.RecurranceRule);
			}
		}

		// Attachments are added last, after all fields of result are filled in.
		AddAttachments(configuration, source, service, categoryManager, idSuffix, result);
		return result;
	}

	/// <summary>
	/// Outside Office 365 imports every resource is accepted. For Office 365, a resource with no
	/// address is dropped, as is one whose address matches the exporting mailbox,
	/// case-insensitively: the impersonated address when impersonating, otherwise the service user.
	/// </summary>
	private static bool IsImportableResource(Configuration configuration, Attendee resource, ExchangeService service)
	{
		if (configuration.MigrationPlatformImport != MigrationPlatformImport.Office365)
		{
			return true;
		}

		var emailAddress = resource.Mailbox.EmailAddress;
		if (string.IsNullOrEmpty(emailAddress))
		{
			return false;
		}

		if (configuration.ExchangeWsCredentialMethodExport != ExchangeCredentialMethod.IMPERSONATE)
		{
			return !emailAddress.Equals(service.UserEmail, StringComparison.OrdinalIgnoreCase);
		}

		return !emailAddress.Equals(service.Service.ImpersonationEmail, StringComparison.OrdinalIgnoreCase);
	}

	private static string FormatAttendee(Attendee attendee)
	{
		var address = attendee.Mailbox.EmailAddress;
		if (address != null)
		{
			switch (attendee.ResponseType)
			{
				case ResponseType.Accepted:
					address = address + "#" + 0;
					break;
				case ResponseType.Declined:
					address = address + "#" + 1;
					break;
				case ResponseType.Tentative:
					address = address + "#" + 3;
					break;
			}

			return address.ToLowerInvariant();
		}

		return string.Empty;
	}

	/// <summary>
	/// Returns one wrapper per occurrence. With no rule it returns a single item with index 0. If
	/// the rule cannot be turned into recurrence objects, it returns the first instance plus one
	/// item per RDATE. Otherwise each parsed recurrence becomes its own item with that recurrence
	/// attached.
	/// </summary>
	public static List<ExchangeAppointment> ExpandRecurrences(Configuration configuration, InternalAppointment source,
		string defaultTimeZone)
	{
		Log.Debug("{0},{1}", source.Id, source.Title);
		var result = new List<ExchangeAppointment>();
		var index = 1;
		if (!string.IsNullOrEmpty(source.RecurranceRule))
		{
			Log.Debug("RecurranceRule={0}", source.RecurranceRule);
			var recurrences = ExchangeICalHelper.BuildRecurranceFromICal(source.StartDate, source.RecurranceRule);
			if (recurrences == null)
			{
				Log.Debug("null_recur");
				var occurrence = CreateExchangeAppointment(configuration, source, defaultTimeZone, index++);
				result.Add(occurrence);
				var repeatDates = ExchangeICalHelper.BuildRepeatsFromRdate(source.RecurranceRule);
				if (repeatDates != null)
				{
					Log.Debug("rdateList.Count={0}", repeatDates.Count);
					// Each repeat keeps the original duration: with a start of 09:00 and end of
					// 10:30, a repeat at 14:00 ends at 15:30. source is changed in place, so after
					// the loop it holds the last repeat's times.
					var duration = source.EndDate - source.StartDate;
					foreach (var repeatDate in repeatDates)
					{
						// A repeat equal to the current start is skipped, since that instance was
						// already added above.
						if (!repeatDate.Equals(source.StartDate))
						{
							source.StartDate = repeatDate;
							source.EndDate = source.StartDate + duration;
							occurrence = CreateExchangeAppointment(configuration, source, defaultTimeZone, index++);
							result.Add(occurrence);
						}
					}
				}

				return result;
			}

			Log.Debug("recurList.Count={0}", recurrences.Count);
			foreach (var recurrence in recurrences)
			{
				var item = CreateExchangeAppointment(configuration, source, defaultTimeZone, index++);
				try
				{
					// The recurrence end date is moved by a day when the start's time of day
					// crosses midnight in UTC for this zone. A missing or unknown WindowsTzId
					// throws here and is only traced, leaving the range unchanged.
					var timeZone = TimeZoneInfo.FindSystemTimeZoneById(source.WindowsTzId);
					if (timeZone.BaseUtcOffset > TimeSpan.Zero)
					{
						// For a +02:00 zone the threshold is 22:00 (midnight minus two hours), so
						// a start at 22:30 or later moves the end date forward one day.
						var date = DateTime.UtcNow;
						date = date.Date;
						date = date.Subtract(timeZone.BaseUtcOffset);
						var threshold = date.TimeOfDay;
						date = item.GetAppointment().StartTime;
						if (date.TimeOfDay >= threshold)
						{
							// Reflection reaches EndDate on whatever range type the recurrence
							// uses; range types without that property are left alone.
							var endDateProperty = recurrence.Range.GetType()
								.GetProperty("EndDate");
							if (endDateProperty != null)
							{
								var endDate = (DateTime) endDateProperty.GetValue(recurrence.Range, null);
								endDateProperty.SetValue(recurrence.Range, endDate.AddDays(1), null);
							}
						}
					}
					else if (timeZone.BaseUtcOffset < TimeSpan.Zero)
					{
						// For a -05:00 zone the threshold is 05:00, so a start before 05:00 moves
						// the end date back one day.
						var date = DateTime.UtcNow;
						date = date.Date;
						date = date.Subtract(timeZone.BaseUtcOffset);
						var threshold = date.TimeOfDay;
						date = item.GetAppointment().StartTime;
						if (date.TimeOfDay < threshold)
						{
							var endDateProperty = recurrence.Range.GetType().GetProperty("EndDate");
							if (endDateProperty != null)
							{
								var endDate = (DateTime) endDateProperty.GetValue(recurrence.Range, null);
								endDateProperty.SetValue(recurrence.Range, endDate.AddDays(-1), null);
							}
						}

						var endDateRange =
							recurrence.Range as EndDateRecurrenceRange;
						// For an EndDateRecurrenceRange one more day is subtracted here, whatever
						// the start time was.
						if (endDateRange != null)
						{
							endDateRange.EndDate = endDateRange.EndDate.AddDays(-1);
						}
					}
				}
				catch (Exception exception)
				{
					Log.Trace(exception, "exchg_extags");
				}

				item.GetAppointment().Recurrence = recurrence;
				result.Add(item);
			}

			return result;
		}

		return new List<ExchangeAppointment> {CreateExchangeAppointment(configuration, source, defaultTimeZone, 0)};
	}

	/// <summary>
	/// Builds one Exchange appointment from the internal model. It mutates source's body fields
	/// when adding hangout or conference links or converting text for EwsDump. The subject and
	/// DisplayName both get the optional configured tag appended.
	/// </summary>
	public static ExchangeAppointment CreateExchangeAppointment(Configuration configuration, InternalAppointment source,
		string defaultTimeZone, int index)
	{
		var created = new ExchangeAppointment(source.Id, source.MessageSize);
		created.SetAppointment(new Appointment(source.Title +
		                                       (!string.IsNullOrEmpty(configuration.AppointmentSubjectTag)
			                                       ? MigrationUtil.BuildTaggedMessageString(configuration.AppointmentSubjectTag)
			                                       : string.Empty)));

		var result = created;
		// Rebuilds the bit set read in ConvertToInternal: meeting gives 1, not owner adds 2.
		long meetingFlags = (source.ExchangeIsMeeting ? 1 : 0) | (!source.IsOwner ? 2 : 0);
		result.GetAppointment().ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.PropertyId33303, meetingFlags));
		// An exported global object id is reused as is; otherwise one is derived from CommonId and
		// the start, so different starts give different ids. The same value is written to both
		// property paths.
		var globalObjectId = string.IsNullOrEmpty(source.ExchangeCleanGlobalObjectId)
			? BuildGlobalObjectId(source.CommonId, source.StartDate)
			: source.ExchangeCleanGlobalObjectId;
		result.GetAppointment().ExtendedProperties.Add(new ExtendedProperty
		{
			PropertyPath = MapiPropertyDefinitions.PropertyId3,
			Value = globalObjectId
		});
		result.GetAppointment().ExtendedProperties.Add(new ExtendedProperty
		{
			PropertyPath = MapiPropertyDefinitions.PropertyId35,
			Value = globalObjectId
		});
		if (source.ExchangeIsInvitesSent)
		{
			result.GetAppointment().ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.PropertyId33321, true));
		}

		// Exported submit and delivery times and message flags are written back verbatim. When
		// absent, the current UTC time or flag value 1 is written instead, so these properties are
		// always present.
		if (!string.IsNullOrEmpty(source.ExchangeClientSubmitTime))
		{
			result.GetAppointment().ExtendedProperties.Add(new ExtendedProperty(MapiPropertyTag.PR_CLIENT_SUBMIT_TIME)
			{
				Value = source.ExchangeClientSubmitTime
			});
		}
		else
		{
			result.GetAppointment().ExtendedProperties.Add(new ExtendedProperty(MapiPropertyTag.PR_CLIENT_SUBMIT_TIME,
				DateTime.UtcNow));
		}

		if (!string.IsNullOrEmpty(source.ExchangeMessageDeliveryTime))
		{
			result.GetAppointment().ExtendedProperties.Add(new ExtendedProperty(MapiPropertyTag.PR_MESSAGE_DELIVERY_TIME)
			{
				Value = source.ExchangeMessageDeliveryTime
			});
		}
		else
		{
			result.GetAppointment().ExtendedProperties.Add(new ExtendedProperty(MapiPropertyTag.PR_MESSAGE_DELIVERY_TIME,
				DateTime.UtcNow));
		}

		if (!string.IsNullOrEmpty(source.ExchangeMessageFlags))
		{
			result.GetAppointment().ExtendedProperties.Add(new ExtendedProperty(MapiPropertyTag.PR_MESSAGE_FLAGS)
			{
				Value = source.ExchangeMessageFlags
			});
		}
		else
		{
			result.GetAppointment().ExtendedProperties.Add(
				new ExtendedProperty(MapiPropertyTag.PR_MESSAGE_FLAGS, 1L));
		}

		var fromAddress = source.FromAddress;

		// The sender address goes through domain replacement first; if that leaves it empty, no
		// organizer or sender properties are added.
		DomainReplacer.ReplaceDomainAddreses(ref fromAddress, DomainReplacementType.Email, configuration);
		if (!string.IsNullOrEmpty(fromAddress))
		{
			var fromName = string.IsNullOrEmpty(source.FromName) ? fromAddress : source.FromName;
			result.GetAppointment().RequiredAttendees.Add(new Attendee(fromAddress,
				string.IsNullOrEmpty(source.FromName) ? fromAddress : source.FromName, ResponseType.Organizer));
			// The sender blob is a hex string of the shared blob header, a fixed marker, the name,
			// a separator and the address, turned into bytes and then Base64.
			var senderBlob = Convert.ToBase64String(StringUtil.HexStringToByteArray(string.Format("{0}{1}{2}{3}{4}",
				new object[]
				{
					InternalMessage.BlobHeader,
					"30",
					StringUtil.ConvertToHex(fromName, 4),
					StringUtil.ConvertToHex("00", 4),
					StringUtil.ConvertToHex(fromAddress, 4)
				})));
			result.GetAppointment().ExtendedProperties.Add(new ExtendedProperty
			{
				PropertyPath = MapiPropertyDefinitions.PropertyTag3102,
				Value = "00"
			});
			result.GetAppointment().ExtendedProperties.Add(new ExtendedProperty
			{
				PropertyPath = MapiPropertyDefinitions.PropertyTag100,
				Value = "00"
			});
			result.GetAppointment().ExtendedProperties.Add(new ExtendedProperty
			{
				PropertyPath = MapiPropertyDefinitions.PropertyTag3103,
				Value = fromAddress
			});
			result.GetAppointment().ExtendedProperties.Add(new ExtendedProperty
			{
				PropertyPath = MapiPropertyDefinitions.PropertyTag101,
				Value = fromAddress
			});
			result.GetAppointment().ExtendedProperties.Add(new ExtendedProperty
			{
				PropertyPath = MapiPropertyDefinitions.PropertyTag66,
				Value = fromName
			});
			result.GetAppointment().ExtendedProperties.Add(new ExtendedProperty
			{
				PropertyPath = MapiPropertyDefinitions.PropertyTag3098,
				Value = fromName
			});
			result.GetAppointment().ExtendedProperties.Add(new ExtendedProperty
			{
				PropertyPath = MapiPropertyDefinitions.PropertyTag65,
				Value = senderBlob
			});
			result.GetAppointment().ExtendedProperties.Add(new ExtendedProperty
			{
				PropertyPath = MapiPropertyDefinitions.PropertyTag3097,
				Value = senderBlob
			});
		}

		// All-day bounds are converted to UTC, but only values at exactly midnight (see
		// ToUtcAllDayTime); timed events keep their values unchanged.
		if (source.AllDay)
		{
			result.GetAppointment().StartTime = ToUtcAllDayTime(source.StartDate, source, defaultTimeZone);
			result.GetAppointment().EndTime = ToUtcAllDayTime(source.EndDate, source, defaultTimeZone);
		}
		else
		{
			result.GetAppointment().StartTime = source.StartDate;
			result.GetAppointment().EndTime = source.EndDate;
		}

		// Categories are copied by name only; colour indices from the internal model are not
		// written here.
		result.GetAppointment().Categories.AddAll(source.Categories.Select(category => category.Name));
		if (!string.IsNullOrEmpty(source.HangoutLink))
		{
			var hangoutHtml = string.Format("\n<html><body><a href=\"{0}\">Join Google Hangout</a></body></html>",
				source.HangoutLink);
			// Existing text is wrapped in square brackets before the link HTML is appended, and a
			// null text becomes just the link HTML.
			if (source.TextContent == null)
			{
				source.TextContent = string.Empty;
			}
			else
			{
				source.TextContent = "[" + source.TextContent + "]";
			}

			source.TextContent += hangoutHtml;
			if (source.HtmlContent == null)
			{
				source.HtmlContent = hangoutHtml;
			}
			else
			{
				source.HtmlContent += hangoutHtml;
			}
		}

		// The conference block is only added for the listed export platform and when the first
		// entry point is a hangouts URL; the first entry point's URI and the notes fill the
		// template placeholders.
		if (configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration && HasHangoutEntryPoint(source))
		{
			var notes = source.ConferenceData.Notes;
			var hangoutUri = source.ConferenceData.EntryPoints.First().Uri;
			var conferenceHtml = EmbedHTMLHelper.ExchangeImportGoogleLocationHost.Replace("{par_hangout}", hangoutUri)
				.Replace("{par_pin}", notes);
			if (string.IsNullOrEmpty(source.HtmlContent))
			{
				source.HtmlContent = conferenceHtml;
			}
			else
			{
				source.HtmlContent += conferenceHtml;
			}
		}

		// For EwsDump, text-only bodies become bracketed HTML content, so the HTML branch below
		// handles them.
		if (configuration.MigrationPlatform == MigrationPlatformExport.EwsDump &&
		    string.IsNullOrEmpty(source.HtmlContent) && !string.IsNullOrEmpty(source.TextContent))
		{
			Log.Trace("convert_{0}", source.Id);
			source.TextContent = "[" + source.TextContent + "]";
			source.HtmlContent = source.TextContent;
		}

		// A configured body type of 0 means no override; then the type is chosen from the content,
		// otherwise the configured Html or Text value is used, and any other value gives All.
		var hasBodyType = configuration.OfficeAppointmentBodyType != 0;
		var bodyType = BodyType.All;
		if (hasBodyType)
		{
			switch (configuration.OfficeAppointmentBodyType)
			{
				case OfficeAppointmentBodyType.Html:
					bodyType = BodyType.Html;
					break;
				case OfficeAppointmentBodyType.Text:
					bodyType = BodyType.Text;
					break;
				default:
					bodyType = BodyType.All;
					break;
			}
		}

		if (!string.IsNullOrEmpty(source.HtmlContent))
		{
			if (PlatformHelper.IsGoogleExport(configuration.MigrationPlatform) ||
			    configuration.MigrationPlatform == MigrationPlatformExport.EwsDump)
			{
				Log.Trace("googleHtmlContent==null_HTML_{0}", source.Id);
				// For these exports, content without opening and closing HTML tags is marked Rtf
				// rather than Html unless a type is configured, and https links are first wrapped
				// in hyperlink elements.
				var containsHtml = StringUtil.ContainsOpeningAndClosingHtmlTags(source.HtmlContent);
				var normalized = StringUtil.NormalizeHttpsLinksWithHyperlinkElement(source.HtmlContent);
				result.GetAppointment().Body = new Body(normalized,
					hasBodyType ? bodyType : (containsHtml ? BodyType.Html : BodyType.Rtf));
			}
			else
			{
				result.GetAppointment().Body = new Body(source.HtmlContent, hasBodyType ? bodyType : BodyType.Html);
			}
		}
		else if (!string.IsNullOrEmpty(source.TextContent))
		{
			result.GetAppointment().Body = new Body(source.TextContent, hasBodyType ? bodyType : BodyType.Text);
		}

		result.GetAppointment().Location = source.Location;
		result.GetAppointment().DisplayName = source.Title +
		                                      (!string.IsNullOrEmpty(configuration.AppointmentSubjectTag)
			                                      ? MigrationUtil.BuildTaggedMessageString(configuration.AppointmentSubjectTag)
			                                      : string.Empty);
		result.GetAppointment().IsAllDayEvent = source.AllDay;
		result.GetAppointment().Sensitivity = source.Private ? Sensitivity.Private : Sensitivity.Normal;
		if (source.Reminder)
		{
			result.GetAppointment().ReminderIsSet = true;
			// A negative reminder time leaves the library's default minutes; larger values are
			// capped at 2629800.
			if (source.ReminderTime >= 0)
			{
				result.GetAppointment().ReminderMinutesBeforeStart =
					Math.Min(2629800, source.ReminderTime);
			}
		}

		// Attendee entries use the "address:code" form parsed by AddAttendee; resources go through
		// the same parser into the Resources list.
		foreach (var toEntry in source.ToList)
		{
			AddAttendee(configuration, toEntry, result.GetAppointment().RequiredAttendees);
		}

		foreach (var ccEntry in source.CcList)
		{
			AddAttendee(configuration, ccEntry, result.GetAppointment().OptionalAttendees);
		}

		var resources = source.ResourceList;
		for (var i = 0; i < resources.Count; i++)
		{
			AddAttendee(configuration, resources[i], result.GetAppointment().Resources);
		}

		switch (source.FreeBusyType)
		{
			case FreeBusyType.Busy:
				result.GetAppointment().BusyStatus = BusyStatus.Busy;
				result.GetAppointment().LegacyFreeBusyStatus = LegacyFreeBusy.Busy;
				break;
			case FreeBusyType.Free:
				result.GetAppointment().BusyStatus = BusyStatus.Free;
				result.GetAppointment().LegacyFreeBusyStatus = LegacyFreeBusy.Free;
				break;
			case FreeBusyType.OutOfOffice:
				result.GetAppointment().BusyStatus = BusyStatus.OutOfOffice;
				result.GetAppointment().LegacyFreeBusyStatus = LegacyFreeBusy.OutOfOffice;
				break;
			case FreeBusyType.Tentative:
				result.GetAppointment().BusyStatus = BusyStatus.Tentative;
				result.GetAppointment().LegacyFreeBusyStatus = LegacyFreeBusy.Tentative;
				break;
			// WorkingElsewhere has no legacy equivalent of its own and is written as Away; an
			// unlisted FreeBusyType leaves both statuses unset.
			case FreeBusyType.WorkingElsewhere:
				result.GetAppointment().BusyStatus = BusyStatus.WorkingElsewhere;
				result.GetAppointment().LegacyFreeBusyStatus = LegacyFreeBusy.Away;
				break;
		}

		// OriginalID stores either the metadata tag or an MD5 of the metadata id, as chosen by
		// GetTagOrMd5.
		result.GetAppointment().ExtendedProperties.Add(new ExtendedProperty(
			new PropertyName("OriginalID"),
			StringUtil.GetTagOrMd5(source.GetMetadataId())));
		return result;
	}

	/// <summary>
	/// Only the first entry point is checked: it must be non-empty and contain the hangouts URL
	/// prefix.
	/// </summary>
	private static bool HasHangoutEntryPoint(InternalAppointment appointment)
	{
		if (appointment.ConferenceData != null && appointment.ConferenceData.EntryPoints != null &&
		    appointment.ConferenceData.EntryPoints.Any() &&
		    !string.IsNullOrEmpty(appointment.ConferenceData.EntryPoints.First().Uri) &&
		    appointment.ConferenceData.EntryPoints.First().Uri.Contains("https://hangouts.google.com/hangouts/_/"))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Values with any time of day are returned unchanged, since only midnight-aligned values are
	/// treated as all-day dates. The zone is taken from WindowsTzId, then the Windows name for TzId
	/// from OlsonMap, then defaultTimeZone. With all three missing the value is returned as is.
	/// </summary>
	private static DateTime ToUtcAllDayTime(DateTime value, InternalAppointment source, string defaultTimeZone)
	{
		if (value.TimeOfDay.Ticks != 0L)
		{
			return value;
		}

		string timeZoneId = null;
		if (!string.IsNullOrEmpty(source.WindowsTzId))
		{
			timeZoneId = source.WindowsTzId;
		}
		else if (!string.IsNullOrEmpty(source.TzId) && TimeZoneUtil.OlsonMap.ContainsKey(source.TzId))
		{
			timeZoneId = TimeZoneUtil.OlsonMap[source.TzId].WindowsName;
		}

		if (timeZoneId == null)
		{
			timeZoneId = defaultTimeZone;
		}

		if (timeZoneId != null)
		{
			return DateTimeUtility.ConvertTime(value, timeZoneId, TimeZoneInfo.Utc.Id);
		}

		return value;
	}

	/// <summary>
	/// Builds a hex string from a fixed prefix, the start's ticks after subtracting 1600 years in
	/// machine byte order, 12 zero bytes and the uppercase MD5 of commonId, then returns the bytes
	/// as Base64. start must be more than 1600 years after DateTime.MinValue or AddYears throws.
	/// </summary>
	private static string BuildGlobalObjectId(string commonId, DateTime start)
	{
		var builder = new StringBuilder("04000080");
		builder.Append(StringUtil.ToHexString(BitConverter.GetBytes(start.AddYears(-1600).Ticks)));
		builder.Append("000000000000000000000000");
		builder.Append(StringUtil.MD5(commonId, false).ToUpperInvariant());
		return Convert.ToBase64String(StringUtil.HexStringToByteArray(builder.ToString()));
	}

	private static void AddAttendee(Configuration configuration, string entry, IList<Attendee> attendees)
	{
		var responseType = ResponseType.NotResponded;

		var parts = entry.Split(new[] {':'});
		if (parts.Length == 1)
		{
			DomainReplacer.ReplaceDomainAddreses(ref entry, DomainReplacementType.Email, configuration);
			if (configuration.ForceAppointmentAcceptance)
			{
				responseType = ResponseType.Accepted;
			}

			if (!string.IsNullOrEmpty(entry))
			{
				attendees.Add(new Attendee(entry, responseType));
				return;
			}
		}
		else if (parts.Length == 2)
		{
			var address = parts[0];
			DomainReplacer.ReplaceDomainAddreses(ref address, DomainReplacementType.Email, configuration);
			if (int.TryParse(parts[1], out var status) && 0 <= status && status <= 3)
			{
				if (status == 0)
				{
					responseType = ResponseType.Accepted;
				}
				else if (status == 1)
				{
					responseType = ResponseType.Declined;
				}
				else if (status == 3)
				{
					responseType = ResponseType.Tentative;
				}
			}

			if (!string.IsNullOrEmpty(address))
			{
				attendees.Add(new Attendee(address, responseType));
			}
		}
	}

	#endregion
}
