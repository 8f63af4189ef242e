/*
 * Decodes the binary recurrence blob of an Exchange calendar item into RecurrencePatternStruct and
 * AppointmentRecurrencePatternStruct objects. Both public methods wrap the byte array in a
 * BinaryReader, which always reads integers little-endian, and share ParseRecurPattern, which
 * reads each field strictly in layout order. The constant groups name the numeric values found in
 * PatternType, RecurFrequency, CalendarType, EndType, FirstDOW and the week-day bitmask, but the
 * parser stores every value raw. Only PatternType and _MaxEID decide how many bytes are read. A
 * buffer shorter than the layout makes BinaryReader throw EndOfStreamException.
 */
using System;
using System.IO;
using System.Linq;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Exchange Calendar Recurrence Parser
    /// </summary>
    /// <remarks>
    /// See https://msdn.microsoft.com/en-us/library/ee202109(v=exchg.80).aspx
    /// </remarks>
    public class RecurrenceParser
    {

        #region Recurrence Periods

        /// <summary>
        /// Recurs each n day from the FirstDateTime, where n is specified in the Period field. The StartTimeOffset and EndTimeOffset fields
        /// specify the time of day at which each instance starts and ends, respectively.
        /// </summary>
        public const UInt16 rptDay = 0;

        /// <summary>
        /// Recurs each n week from the FirstDateTime, where n is specified in the Period field. The StartTimeOffset and EndTimeOffset
        /// fields specify the time of day at which each instance starts and ends, respectively.
        /// </summary>
        public const UInt16 rptWeek = 1;

        /// <summary>
        /// Recurs each n months, on the ddth day of the month. The StartTimeOffset and EndTimeOffset fields
        /// specify the time of day at which each instance starts and ends, respectively.
        /// </summary>
        public const UInt16 rptMonth = 2;

        /// <summary>
        /// Recurs each n months, on the xth instance of the day specified in the PatternSpecific field (day of week with x being the first,
        /// second, third, fourth, or last of that day of the month). The StartTimeOffset and EndTimeOffset fields specify the time of day at
        /// which each instance starts and ends, respectively.
        /// </summary>
        public const UInt16 rptMonthNth = 3;

        /// <summary>
        /// Recurs every n months, on the last day of the month. The StartTimeOffset and EndTimeOffset fields specify the time of day at which
        /// each instance starts and ends, respectively.
        /// </summary>
        public const UInt16 rptMonthEnd = 4;

        /// <summary>
        /// valid for HijriCalendar recurrences. Recurs each n months, on the ddth day of the month. The StartTimeOffset and EndTimeOffset
        /// fields specify the time of day at which each instance starts and ends, respectively.
        /// </summary>
        public const UInt16 rptHjMonth = 10;

        /// <summary>
        /// valid for HijriCalendar recurrences. Recurs each n months, on the xth instance of the day specified in the PatternSpecific field
        /// (day of week with x being the first, second, third, fourth, or last of that day of the month). The StartTimeOffset and EndTimeOffset
        /// fields specify the time of day at which each instance starts and ends, respectively.
        /// </summary>
        public const UInt16 rptHjMonthNth = 11;

        /// <summary>
        /// valid for HijriCalendar recurrences. Recurs every n months, on the last day of the month. The StartTimeOffset and EndTimeOffset fields
        /// specify the time of day at which each instance starts and ends, respectively.
        /// </summary>
        public const UInt16 rptHjMonthEnd = 12;

        /// <summary>
        /// Daily recurrence pattern
        /// </summary>
        public const UInt16 rcfDaily = 8202;

        /// <summary>
        /// Weekly recurrence pattern 
        /// </summary>
        public const UInt16 rcfWeekly = 8203;

        /// <summary>
        /// Monthly recurrence pattern
        /// </summary>
        public const UInt16 rcfMonthly = 8204;

        /// <summary>
        /// Yearly recurrence pattern
        /// </summary>
        public const UInt16 rcfYearly = 8205;


        /// <summary>
        /// Unknown calendar type. Assumed to be the default for the locale.
        /// </summary>
        public const UInt16 calDefault = 0;

        /// <summary>
        /// Gregorian
        /// </summary>
        public const UInt16 calGregorian = 1;

        /// <summary>
        /// Gregorian (U.S.)
        /// </summary>
        public const UInt16 calGregorianUS = 2;

        /// <summary>
        /// Recur until a specified end date.
        /// </summary>
        public const UInt32 etDate = 0x00002021;

        /// <summary>
        /// Recur N number of times.
        /// </summary>
        public const UInt32 etAfterN = 0x00002022;

        /// <summary>
        /// Recur forever.
        /// </summary>
        public const UInt32 etNever = 0x00002023;


        /// <summary>
        /// Another EndType value next to etNever. ParseRecurPattern stores EndType without
        /// comparing it to any end-type constant.
        /// </summary>
        public const UInt32 etNeverAlt = 0xFFFFFFF;

        #endregion

        #region First Day of Week Enums

        /// <summary>
        /// Sunday first day of week
        /// </summary>
        public const UInt32 fdowSunday = 0x00000000;

        /// <summary>
        /// Monday (Default)
        /// </summary>
        public const UInt32 fdowMonday = 0x00000001;

        /// <summary>
        /// Tuesday first day of week
        /// </summary>
        public const UInt32 fdowTuesday = 0x00000002;

        /// <summary>
        /// Wednesday first day of week 
        /// </summary>
        public const UInt32 fdowWednesday = 0x00000003;

        /// <summary>
        /// Thursday first day of week
        /// </summary>
        public const UInt32 fdowThursday = 0x00000004;

        /// <summary>
        /// Friday first day of week
        /// </summary>
        public const UInt32 fdowFriday = 0x00000005;

        /// <summary>
        /// Saturday first day of week
        /// </summary>
        public const UInt32 fdowSaturday = 0x00000006;

        #endregion

        #region nMonthInstance

        /// <summary>
        /// First occurance in Month.
        /// </summary>
        public const UInt64 ptnMonthNFirst = 0x0000000000000001;

        /// <summary>
        /// Second occurance in Month.
        /// </summary>
        public const UInt64 ptnMonthNSecond = 0x0000000000000002;

        /// <summary>
        /// Third occurance in Month.
        /// </summary>
        public const UInt64 ptnMonthNThird = 0x0000000000000003;

        /// <summary>
        /// Fourth occurance in Month.
        /// </summary>
        public const UInt64 ptnMonthNFourth = 0x0000000000000004;

        /// <summary>
        /// Last occurance in Month.
        /// </summary>
        public const UInt64 ptnMonthNLast = 0x0000000000000005;

        #endregion

        #region Week Flags

        /// <summary>
        /// Recur on Sunday.
        /// </summary>      
        public const byte ptnWeekSunday = 0x01;

        /// <summary>
        /// Recur on Monday.
        /// </summary>    
        public const byte ptnWeekMonday = 0x02;

        /// <summary>
        /// Recur on Tuesday.
        /// </summary>
        public const byte ptnWeekTuesday = 0x04;

        /// <summary>
        /// Recur on Wednesday.
        /// </summary>    
        public const byte ptnWeekWednesday = 0x08;

        /// <summary>
        /// Recur on Thursday.
        /// </summary>    
        public const byte ptnWeekThursday = 0x10;

        /// <summary>
        /// Recur on Friday.
        /// </summary>
        public const byte ptnWeekFriday = 0x20;

        /// <summary>
        /// Recur on Saturday.
        /// </summary>
        public const byte ptnWeekSaturday = 0x40;

        #endregion

        #region End Date

        /// <summary>
        /// End Date: None
        /// </summary>
        public const UInt32 endDtNone = 0x5AE980DF;

        #endregion

        #region Limits

        /// <summary>
        /// Maximum Size of Each Recurrence Pattern.
        /// </summary>
        public const int _MaxBytes = 65535;

        /// <summary>
        /// Maximum Number of Exceptions.
        /// </summary>
        public const int _MaxDepth = 50;

        /// <summary>
        /// Maximum Number of Instances.
        /// </summary>
        public const int _MaxEID = 500;

        /// <summary>
        /// Maximum Entries for Small Size.
        /// </summary>
        public const int _MaxEntriesSmall = 500;

        /// <summary>
        /// Maximum Entries for Large Size.
        /// </summary>
        public const int _MaxEntriesLarge = 1000;

        /// <summary>
        /// Maximum Entries for Extra Large Size.
        /// </summary>
        public const int _MaxEntriesExtraLarge = 1500;

        /// <summary>
        /// Maximum Entries for Enormous Size.
        /// </summary>
        public const int _MaxEntriesEnormous = 10000;
        #endregion


        /// <summary>
        /// parses an appointment recurrence pattern from a buffer
        /// </summary>
        /// <param name="buffer">the bytes in the pattern</param>
        /// <returns>Returns a structure containing all fields were set from the arrary parameter input.</returns>
        public AppointmentRecurrencePatternStruct ParseAppointmentRecurrencePattern(byte[] buffer)
        {
            // Disposing the BinaryReader also disposes the MemoryStream it wraps.
            // Object-initializer assignments run in written order, so RecurrencePattern is read
            // first and the four UInt32 members come straight after its EndDate. Reordering these
            // lines would shift every offset.
            using (var memoryStream = new BinaryReader(new MemoryStream(buffer)))
            {
                // Only these five members are assigned. Any bytes after EndTimeOffset are left
                // unread.
                return new AppointmentRecurrencePatternStruct
                {
                    RecurrencePattern = ParseRecurPattern(memoryStream),
                    ReaderVersion2 = memoryStream.ReadUInt32(),
                    WriterVersion2 = memoryStream.ReadUInt32(),
                    StartTimeOffset = memoryStream.ReadUInt32(),
                    EndTimeOffset = memoryStream.ReadUInt32()
                };
            }
        }

        /// <summary>
        /// parses a recurrence pattern
        /// </summary>
        /// <param name="buffer">the input bytes</param>
        /// <returns>the recurppattern</returns>
        public RecurrencePatternStruct ParseRecurrence(byte[] buffer)
        {
            // Reads only the recurrence pattern. Trailing bytes are ignored, so an appointment
            // blob passed here yields the same pattern that ParseAppointmentRecurrencePattern puts
            // in RecurrencePattern.
            using (var memoryStream = new BinaryReader(new MemoryStream(buffer)))
            {
                return ParseRecurPattern(memoryStream);   
            }
        }

        #region Private Methods

        /// <summary>
        /// parses the recurrance pattern
        /// </summary>
        /// <param name="memoryStream">a memory stream</param>
        /// <returns>a reccur pattern</returns>
        private RecurrencePatternStruct ParseRecurPattern(BinaryReader memoryStream)
        {
            // The fixed header is 22 bytes: five UInt16 fields (10 bytes) and then three UInt32
            // fields (12 bytes). PatternTypeSpecific always gets a fresh object, even for day
            // patterns that fill nothing in it.
            var pattern = new RecurrencePatternStruct
            {
                ReaderVersion = memoryStream.ReadUInt16(),
                WriterVersion = memoryStream.ReadUInt16(),
                RecurFrequency = memoryStream.ReadUInt16(),
                PatternType = memoryStream.ReadUInt16(),
                CalendarType = memoryStream.ReadUInt16(),
                FirstDateTime = memoryStream.ReadUInt32(),
                Period = memoryStream.ReadUInt32(),
                SlidingFlag = memoryStream.ReadUInt32(),
                PatternTypeSpecific = new PatternTypeSpecificStruct()
            };

            // PatternType sets the size of the type-specific block: 0 bytes for day and unlisted
            // types, 4 for week and the month-day kinds, and 8 for the Nth kinds.
            switch (pattern.PatternType)
            {
                case rptWeek:
                    // The byte is a bitmask of the ptnWeek flags. For example, 0x22 is
                    // ptnWeekMonday (0x02) plus ptnWeekFriday (0x20). Skipping the next 3 bytes
                    // makes the block 4 bytes long.
                    pattern.PatternTypeSpecific.WeekRecurrencePattern = memoryStream.ReadByte(); // Byte1 only
                    memoryStream.ReadBytes(3); // Reserved
                    break;
                // Gregorian and Hijri month-day, month-end and Hijri month-end patterns share one
                // 4-byte UInt32 layout.
                case rptMonth:
                case rptMonthEnd:
                case rptHjMonth:
                case rptHjMonthEnd:
                    pattern.PatternTypeSpecific.MonthRecurrencePattern = memoryStream.ReadUInt32();
                    break;
                // Nth patterns read a day-of-week mask byte, skip 3 bytes, and then read the
                // UInt32 instance number, 8 bytes in all.
                case rptMonthNth:
                case rptHjMonthNth:
                    pattern.PatternTypeSpecific.MonthNthRecurrencePatternDayOfWeek = memoryStream.ReadByte(); // DayOfWeek: Byte1 only
                    memoryStream.ReadBytes(3); // Reserved
                    pattern.PatternTypeSpecific.MonthNthRecurrencePatternN = memoryStream.ReadUInt32();
                    break;
                
                // Day and any unlisted PatternType read no type-specific bytes, so the next read
                // takes EndType straight after SlidingFlag.
                case rptDay:
                default:
                    break;
            }

            // Ends
            pattern.EndType = memoryStream.ReadUInt32();
            // OccurrenceCount is read whatever EndType says.
            pattern.OccurrenceCount = memoryStream.ReadUInt32();

            // Other
            pattern.FirstDOW = memoryStream.ReadUInt32();
            // The count decides how many 4-byte dates follow.
            pattern.DeletedInstanceCount = memoryStream.ReadUInt32();

            // A count of 0 gives an empty array. A count of 500 or more leaves
            // DeletedInstanceDates null and reads no dates. A count of 3 reads 12 bytes.
            if (pattern.DeletedInstanceCount < _MaxEID)
            {
                pattern.DeletedInstanceDates = new UInt32[pattern.DeletedInstanceCount];

                for (UInt32 i = 0; i < pattern.DeletedInstanceCount; i++)
                {
                    pattern.DeletedInstanceDates[i] = memoryStream.ReadUInt32();
                }
            }

            // Read straight after the deleted dates, or straight after the count when those were
            // not read.
            pattern.ModifiedInstanceCount = memoryStream.ReadUInt32();

            // The dates are read only when the modified count is no greater than the deleted count
            // and below 500. Deleted 3 with modified 2 reads two dates (8 bytes). Deleted 3 with
            // modified 4 leaves ModifiedInstanceDates null and reads none.
            if ((pattern.ModifiedInstanceCount <= pattern.DeletedInstanceCount) && (pattern.ModifiedInstanceCount < _MaxEID))
            {
                pattern.ModifiedInstanceDates = new UInt32[pattern.ModifiedInstanceCount];

                for (UInt32 i = 0; i < pattern.ModifiedInstanceCount; i++)
                {
                    pattern.ModifiedInstanceDates[i] = memoryStream.ReadUInt32();
                }


            }

            // StartDate and EndDate close the pattern. In an appointment blob, ReaderVersion2
            // follows EndDate directly.
            pattern.StartDate = memoryStream.ReadUInt32();
            pattern.EndDate = memoryStream.ReadUInt32();

            // Either date array may be null, so callers must check before indexing.
            return pattern;
        }

        #endregion
    }

    /// <summary>
    /// Contains information needed for parsing the AppointmentRecurrencePattern byte array.
    /// </summary>
    public class RecurrencePatternStruct
    {
        /// <summary>
        /// Version of the client code expected to read this array.
        /// </summary>
        public UInt16 ReaderVersion;

        /// <summary>
        /// Version of the client code that wrote this array.
        /// </summary>
        public UInt16 WriterVersion;

        /// <summary>
        /// Indicates the frequency of the recurrence.
        /// </summary>
        public UInt16 RecurFrequency;

        /// <summary>
        /// Specifies the type of the recurrence pattern.
        /// </summary>
        public UInt16 PatternType;

        /// <summary>
        /// Specifies the type of calendar the recurring item is being sent from.
        /// </summary>
        public UInt16 CalendarType;

        /// <summary>
        /// The date/time of the first event in the recurring series.
        /// </summary>
        public UInt32 FirstDateTime;

        /// <summary>
        /// The interval of the recurrence; the unit depends on the Recurring Frequency.
        /// </summary>
        public UInt32 Period;

        /// <summary>
        /// By definition, this is a reserved field and its value is not expected to appear in a well-formed message. Its value is set 
        /// to 0x00000441 (Sliding Flag and Sun, Mon, Tues, Wed, Thurs, Fri and Sat flags) when HijriCalendar is selected, and 
        /// to 0x00000001 (Sliding Flag) in all other cases. If present, its value is expected to be ignored.
        /// </summary>
        public UInt32 SlidingFlag;

        /// <summary>
        /// Structure containing fields specific to the type of pattern indicated by the PatternType field (Day, Week, Month, 
        /// MonthNth, MonthEnd, HijriMonth, HijriMonthNth, HijriMonthEnd).
        /// </summary>
        public PatternTypeSpecificStruct PatternTypeSpecific;

        /// <summary>
        /// A value indicating how the recurrence will end.
        /// </summary>
        public UInt32 EndType;

        /// <summary>
        /// The number of occurrences after which the recurrence ends.
        /// </summary>
        public UInt32 OccurrenceCount;

        /// <summary>
        /// The first day of the week.
        /// </summary>
        public UInt32 FirstDOW;

        /// <summary>
        /// The number of instances in the recurring series that were deleted or modified.
        /// </summary>
        public UInt32 DeletedInstanceCount;

        /// <summary>
        /// An array with one entry for each of the deleted instances in the recurring series. More precisely, this array contains 
        /// one value for each instance in the recurring series that was deleted or changed. 
        /// </summary>
        public UInt32[] DeletedInstanceDates;

        /// <summary>
        /// The number of instances in the recurring series that were modified.
        /// </summary>
        public UInt32 ModifiedInstanceCount;

        /// <summary>
        /// An array of values with one value for each of the modified instances in the recurring series. More precisely, 
        /// this array contains exactly one value for each index in the recurring series that has been edited.
        /// </summary>
        public UInt32[] ModifiedInstanceDates;

        /// <summary>
        /// The actual date (in minutes since midnight, January 1, 1601) on which the recurrence begins.
        /// </summary>
        public UInt32 StartDate;

        /// <summary>
        /// The actual date (in minutes since midnight, January 1, 1601) on which the recurrence ends.
        /// </summary>
        public UInt32 EndDate;
    }
}
