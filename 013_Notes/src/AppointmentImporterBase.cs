/*
 * Converts the fields of a Notes calendar document into data on a repeating item: a time zone
 * looked up from an encoded UTC offset, a start/end pair, a recurrence rule text, and file
 * attachments. ApplyRecurrence reads the Notes fields and corrects the item's start and end. It
 * then writes either an explicit RDATE list of instance dates or an RRULE built from the repeat
 * unit, interval and count or end date. ConvertCount and SameDates are helpers for that rule.
 * ImportEmbeddedAttachments walks the document's items and hands each attachment name to
 * ImportAttachment, which extracts the file through a temporary path. All members are static and
 * share one logger.
 */
using System;
using mireza.Migration.Core;
using Domino;
using System.IO;
using mireza.Common;
using System.Text;
using System.Collections.Generic;
using NLog;
namespace mireza.Migration.Notes;

class AppointmentImporterBase
{
    public AppointmentImporterBase() { }

    private static Logger Logger = LogManager.GetLogger("AppointmentImporterBase");

    /// <summary>
    /// Splits the recurrence data on '$' into named parts and reads the "Timezone" part as a
    /// number. Returns null when that part is missing, is not a number, or matches no known offset.
    /// </summary>
    protected static TimeZoneDetail FindTimeZone(string recurrenceData, string year)
    {

        SafeDictionary<string, string> recurrenceDataParts = ICalHelper.GetRecurranceParts(recurrenceData, '$');

        if (recurrenceDataParts.ContainsKey("Timezone"))
        {
            double tzOffset = 0;
            if (double.TryParse(recurrenceDataParts["Timezone"], out tzOffset))
            {
                // The stored offset is negated before the lookup, so a part value of 5 is looked
                // up under the key -5.
                if (TimeZoneUtil.OffsetMap.ContainsKey(-tzOffset))
                {
                    string timeZoneOlsonKey = TimeZoneUtil.OffsetMap[-tzOffset];
                    TimeZoneDetail tz = TimeZoneUtil.OlsonMap[timeZoneOlsonKey];

                    Logger.Debug($"Time zone dected olson: {tz.OlsonId} , Win: {tz.WindowsName}");

                    return tz;
                }

                // Only a parsed value with no match is logged; a missing or unparsable part
                // returns null silently.
                Logger.Debug($"Calndar offset value has no time zone match from olson: {-tzOffset}");
            }
        }
        return null;
    }

    /// <summary>
    /// Always overwrites record.StartDate and record.EndDate. It returns false only when there is
    /// no usable pattern and no instance dates, and in that case it leaves RecurranceRule
    /// untouched. Otherwise it stores the built rule text and returns true.
    /// </summary>
    protected static bool ApplyRecurrence(IRepeatingItem record, NotesDocument notesDocument, TimeZoneDetail oTimeZone, string exportTimeZone, bool removeRecurrence)
    {
        string repeatHow = NoteFieldReader.GetFirstItemText(notesDocument, "RepeatHow");

        string repeatWeekends = NoteFieldReader.GetItemText(notesDocument, "RepeatWeekends");

        int repeatFor = NoteFieldReader.GetItemInt(notesDocument, "RepeatFor");

        string repeatForUnit = NoteFieldReader.GetFirstItemText(notesDocument, "RepeatForUnit");

        string repeatAdjust = NoteFieldReader.GetFirstItemText(notesDocument, "RepeatAdjust");

        int recurrenceInterval = NoteFieldReader.GetItemInt(notesDocument, "RepeatInterval");

        string recurDataType = NoteFieldReader.GetFirstItemText(notesDocument, "RepeatDataType");

        DateTime startRepeat = NoteFieldReader.GetItemDate(notesDocument, "StartDateTime");

        DateTime endRepeat = NoteFieldReader.GetItemDate(notesDocument, "EndDateTime");

        DateTime repeatUntil = NoteFieldReader.GetItemDate(notesDocument, "RepeatUntil");

        var repeatDates = NoteFieldReader.GetItemDateList(notesDocument, "RepeatInstanceDates");
        var repeatDatesFormally = NoteFieldReader.GetItemDateList(notesDocument, "RepeatDates");
        var repeatEndDates = NoteFieldReader.GetItemDateList(notesDocument, "RepeatEndDates");

        string recurrenceRepeats = NoteFieldReader.GetFirstItemText(notesDocument, "RepeatUnit");

        Logger.Debug("Recurrence: How {0}, Weekends {1}, For {2}, ForUnit {3}, Adjust {4}, Interval {5}, DataType {6}, Start {7}, End {8}, Until {9}, Unit {10}",
            new object[] { repeatHow, repeatWeekends, repeatFor, repeatForUnit, repeatAdjust, recurrenceInterval, recurDataType, startRepeat, endRepeat, repeatUntil, recurrenceRepeats });
        Logger.Debug<int?, int?, int?>("Recurrence dates: instances {0}, former {1}, ends {2}", repeatDates?.Count, repeatDatesFormally?.Count, repeatEndDates?.Count);

        var recurrenceParts = new System.Text.StringBuilder();

        // Keeps the original duration so the end can be rebuilt if the start moves. For example, a
        // start of 09:00 and an end of 10:30 give 1h30. A one-hour fallback is used when the end
        // is not after the start.
        TimeSpan timeDiff;
        if (endRepeat > startRepeat)
        {
            timeDiff = endRepeat - startRepeat;
        }
        else
        {
            timeDiff = new TimeSpan(1,0,0);
        }

        bool isCustom = false;

        // The series is treated as custom when the first instance date differs from StartDateTime.
        // It is also custom when the instance list differs from RepeatDates. SameDates counts an
        // empty RepeatDates list as equal, so a missing list alone does not make the series
        // custom.
        if (repeatDates != null && repeatDates.Count > 0)
        {
            if (startRepeat != repeatDates[0])
            {
                isCustom = true;
                startRepeat = repeatDates[0];

                // The end moves together with the start only when RepeatEndDates has values;
                // otherwise the old end is kept and may now lie before the new start.
                if (repeatEndDates != null && repeatEndDates.Count > 0)
                {
                    endRepeat = repeatEndDates[0];
                }
            }
            else if (!SameDates(repeatDates, repeatDatesFormally))
            {
                isCustom = true;
            }
        }

        // Rebuilds an end that is not after the start from the saved duration. For example, a
        // start moved to 14:00 with no end dates and a 1h30 duration gives 15:30.
        if (endRepeat <= startRepeat)
        {
            endRepeat = startRepeat + timeDiff;
        }

        record.StartDate = startRepeat;
        record.EndDate = endRepeat;

        Logger.Debug("Recurrence applied: How {0}, Weekends {1}, For {2}, ForUnit {3}, Adjust {4}, Interval {5}, DataType {6}, Start {7}, End {8}, Until {9}, Unit {10}",
            new object[] { repeatHow, repeatWeekends, repeatFor, repeatForUnit, repeatAdjust, recurrenceInterval, recurDataType, startRepeat, endRepeat, repeatUntil, recurrenceRepeats });

        // The start/end block is written first. An empty Windows name is passed when no time zone
        // is known.
        string result = ICalHelper.BuildICalStartEnd(startRepeat, endRepeat, record.AllDay, oTimeZone == null? string.Empty : oTimeZone.WindowsName);
        recurrenceParts.Append(result);


        // No unit, a unit of "None", or a custom series all fall back to listing every instance
        // date explicitly.
        if ((string.IsNullOrEmpty(recurrenceRepeats) || recurrenceRepeats.Equals("None")) | isCustom)
        {
            Logger.Warn("No recurrence pattern detected.");

            if (repeatDates == null || repeatDates.Count == 0) return false;

            if(oTimeZone != null && !string.IsNullOrEmpty(oTimeZone.OlsonId))
            {
                // With an Olson id, the dates are written as local wall-clock times tagged with
                // TZID. Otherwise each date is formatted by ICalHelper.GetZTime.
                recurrenceParts.Append($"RDATE;TZID={oTimeZone.OlsonId};VALUE=DATE-TIME:");
                string comma3 = string.Empty;

                foreach (var date in repeatDates)
                {
                    // The 4096 limit applies to the whole builder, including the start/end block.
                    // It is checked before each date is appended, so the text can pass the limit
                    // by one entry and later dates are dropped.
                    if (recurrenceParts.Length >= 4096) break;

                    recurrenceParts.Append(comma3);
                    recurrenceParts.Append(date.ToString(@"yyyyMMdd\THHmmss"));
                    comma3 = ",";
                }
            }
            else
            {
                recurrenceParts.Append("RDATE;VALUE=DATE-TIME:");
                string comma4 = string.Empty;

                foreach (var date in repeatDates)
                {
                    if (recurrenceParts.Length >= 4096) break;

                    recurrenceParts.Append(comma4);
                    recurrenceParts.Append(ICalHelper.GetZTime(date));
                    comma4 = ",";
                }
            }
        }
        else
        {
            // A data type other than "D" is only logged; the rule is still built from the other
            // fields.
            if (!string.IsNullOrEmpty(recurDataType) && !recurDataType.Equals("D"))
            {
                Logger.Warn("Recurrence data type is not supported.");
            }

            recurrenceParts.Append("RRULE:");

            recurrenceParts.Append(ItemNameMapper.MapStatus(recurrenceRepeats));

            // An interval of 1 or less adds no INTERVAL part.
            if (recurrenceInterval > 1)
            {
                recurrenceParts.Append($";INTERVAL={recurrenceInterval}");
            }

            // Extra rule parts from the weekend and adjust fields are added only for units that
            // ItemNameMapper reports as reserved names. Nothing is added when that output is
            // empty.
            if (ItemNameMapper.IsReservedName(recurrenceRepeats))
            {
                string comma2 = ItemNameMapper.BuildOutput(recurrenceRepeats, repeatWeekends, repeatAdjust);
                if (!string.IsNullOrEmpty(comma2))
                {
                    recurrenceParts.Append(';');
                    recurrenceParts.Append(comma2);
                }
            }

            // This separator comes before the closing UNTIL or COUNT part, which every RRULE built
            // here ends with.
            recurrenceParts.Append(';');

            // For "F" with a unit, the end is computed from the already corrected record.EndDate.
            // An unrecognised unit letter leaves the UNTIL equal to that end. With no unit, the
            // raw repeat count becomes COUNT.
            if (repeatHow.Equals("F"))
            {
                if (!string.IsNullOrEmpty(repeatForUnit) && !repeatForUnit.Equals("None"))
                {
                    DateTime untilDate = record.EndDate;
                    switch (repeatForUnit)
                    {
                        case "D":
                            untilDate = record.EndDate.AddDays(ConvertCount(repeatFor, recurrenceRepeats, repeatForUnit, false));
                            break;
                        case "M":
                            untilDate = record.EndDate.AddMonths(ConvertCount(repeatFor, recurrenceRepeats, repeatForUnit, false));
                            break;
                        case "W":
                            untilDate = record.EndDate.AddDays(ConvertCount(repeatFor, recurrenceRepeats, repeatForUnit, true));
                            break;
                        case "Y":
                            untilDate = record.EndDate.AddYears(ConvertCount(repeatFor, recurrenceRepeats, repeatForUnit, false));
                            break;
                    }

                    recurrenceParts.Append(string.Format("UNTIL={0}", ICalHelper.GetZTime(untilDate)));
                }
                else
                {
                    recurrenceParts.Append(string.Format("COUNT={0}", repeatFor));
                }
            }
            else
            {
                // Any other RepeatHow uses midnight after the RepeatUntil day, so instances on
                // that final day are still included.
                recurrenceParts.Append(string.Format("UNTIL={0}", ICalHelper.GetZTime(repeatUntil.Date.AddDays(1))));
            }
        }

        record.RecurranceRule = recurrenceParts.ToString();

        Logger.Debug("Recurrence rule result: " + record.RecurranceRule);

        return true;
    }
    /// <summary>
    /// Turns the repeat count into days, months or years to add to the end date. One is subtracted
    /// unless the unit's mapped flag value is greater than the repeat unit's flag value. For
    /// example, 3 with inWeeks true gives 3*7-1 = 20 when the subtraction applies, otherwise 21.
    /// </summary>
    private static int ConvertCount(int repeatCount, string recurrenceRepeats, string repeatForUnit, bool inWeeks)
    {
        int comparisonValue = ItemNameMapper.MapFlags(repeatForUnit) > ItemNameMapper.MapFlags(recurrenceRepeats) ? 0 : 1;

        if (!inWeeks)
        {
            return repeatCount - comparisonValue;
        }
        
        return (repeatCount * 7) - comparisonValue;
    }

    /// <summary>
    /// Compares the lists position by position, so the order of dates matters. A null or empty
    /// second list counts as equal, and the first list must not be null.
    /// </summary>
    protected static bool SameDates(List<DateTime> allDates, List<DateTime> dates)
    {
        if (dates == null || dates.Count == 0) return true;
        if (allDates.Count != dates.Count) return false;

        for (int i = 0; i < allDates.Count; i++)
        {
            var d = allDates[i];
            var d2 = dates[i];

            if (d != d2) return false;
        }

        return true;
    }
    /// <summary>
    /// Appends document attachments if supported on migration settings
    /// </summary>
    protected static void ImportEmbeddedAttachments(Configuration config, NotesDocument notesDoc, InternalRepeatingItem itemWithAttachment, string folderCollectionPath)
    {
        try
        {
            // Whether attachments are migrated is decided separately for appointments and for
            // other repeating items such as tasks.
            bool attEnabled = config.MigrateAppointmentAttachments(itemWithAttachment is InternalAppointment);
            if (!attEnabled)
            {
                Logger.Debug("Attachment support skipped, disabled on migration configuration");
                return;
            }

            Logger.Debug("Attempting to load attachment");
            if (notesDoc.HasEmbedded)
            {
                // Each item is handled in its own try block, so one bad attachment is logged and
                // skipped without stopping the others. Every item's COM object is released in
                // finally, whether or not it is an attachment.
                foreach (NotesItem itemObject in (object[])notesDoc.Items)
                {
                    if (itemObject == null) continue;

                    try
                    {
                        if (itemObject.type == IT_TYPE.ATTACHMENT)
                        {
                            object[] values = (object[])itemObject.Values;

                            if (values.Length != 0)
                            {
                                // Only the first value of an attachment item is used, as the
                                // attachment name.
                                ImportAttachment(config, notesDoc, values[0].ToString(), itemWithAttachment, folderCollectionPath);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn(ex, "Failed to load attachment: " + ex.Message);
                    }
                    finally
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(itemObject);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any other failure, such as reading the configuration or the item list, is logged and
            // swallowed, so the calling import continues without attachments.
            Logger.Warn(ex, "Failed to load attachments: " + ex.Message);
        }
    }

    /// <summary>
    /// Gets the content of the notes attachment and appends it to the record
    /// </summary>
    protected static void ImportAttachment(Configuration config, NotesDocument document, string attachmentName, InternalRepeatingItem recordToAppendAttachment, string folderCollectionPath)
    {
        Logger.Debug("Adding attachment: " + attachmentName);

        // The content goes through a temporary file on disk because it is extracted by file path
        // and then read back as bytes.
        string tempFile = config.StorageContext.GetTempFileName(config.ApplicationName);

        NotesEmbeddedObject attachmentObject = null;
        try
        {
            attachmentObject = document.GetAttachment(attachmentName);

            Logger.Debug("Got attachment object");

            // A name that resolves to no attachment adds nothing and logs nothing beyond the
            // earlier debug lines.
            if (attachmentObject != null)
            {
                attachmentObject.ExtractFile(tempFile);

                byte[] fileContent = File.ReadAllBytes(tempFile);
                recordToAppendAttachment.Attachments.Add(new ItemAttachment { FileName = attachmentName, Content = fileContent, IsInline = false });
            }

        }
        catch (Exception ex)
        {
            Logger.Warn(ex ,"failed to add attachment: " + ex.Message);
        }
        finally
        {
            // The temporary file is deleted and the embedded object released even when extraction
            // or reading fails. Failures are only logged, so the caller never sees an exception
            // from here.
            if (File.Exists(tempFile))
            {
                File.Delete(tempFile);
            }

            if (attachmentObject != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(attachmentObject);
            }

        }
    }
}
