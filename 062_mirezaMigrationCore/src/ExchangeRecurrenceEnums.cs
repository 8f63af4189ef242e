namespace mireza.Migration.Core
{
    /// <summary>
    /// Pattern types of an Exchange recurrence blob (RecurrencePatternStruct.PatternType), as
    /// ExchangeWebDavICalHelper switches on them.
    /// </summary>
    public enum eStatusRPType : ushort
    {
        Day = 0,
        Week = 1,
        Month = 2,
        NthMonth = 3,
        MonthEnd = 4
    }

    /// <summary>
    /// Recurrence frequencies of an Exchange recurrence blob (RecurrencePatternStruct.RecurFrequency).
    /// </summary>
    public enum eStatusRecurInterval : ushort
    {
        Daily = 0x200A,
        Weekly = 0x200B,
        Monthly = 0x200C,
        Yearly = 0x200D
    }

    /// <summary>
    /// How an Exchange recurrence ends (RecurrencePatternStruct.EndType).
    /// </summary>
    public enum eStatusRptEndType : uint
    {
        AfterDate = 0x2021,
        AfterNOccurrences = 0x2022,
        NeverEnd = 0x2023
    }

    /// <summary>
    /// Day bits of an Exchange recurrence week mask, Sunday first.
    /// </summary>
    public enum eExchangeRecurDays : byte
    {
        Sunday = 0x01,
        Monday = 0x02,
        Tuesday = 0x04,
        Wednesday = 0x08,
        Thursday = 0x10,
        Friday = 0x20,
        Saturday = 0x40
    }
}
