namespace mireza.Migration.ExchangeWS
{
    // Small name tables 026 uses whose source files were missing; written from the callers.

    /// <summary>Kinds of mailbox delegation MailDelegateImporter records and applies (the values of Core's MailDelegateType).</summary>
    public static class MailDelegates
    {
        public const string SendAs = mireza.Migration.Core.MailDelegateType.SendAs;
        public const string SendOnBehalf = mireza.Migration.Core.MailDelegateType.SendOnBehalf;
        public const string FullAccess = mireza.Migration.Core.MailDelegateType.FullAccess;
    }

    /// <summary>Display names of Outlook's system folders that AddressBookImporter maps to its own
    /// (localised) group names.</summary>
    public static class WellKnownFolderName
    {
        public const string Journal = "Journal";
        public const string Notes = "Notes";
        public const string Tasks = "Tasks";
        public const string TodoSearch = "To-Do Search";
    }
}

namespace mireza.Migration.ExchangeWS
{
    /// <summary>Exchange item classes the importer names.</summary>
    public static class ExchangeMessageTypes
    {
        public const string IpmNote = "IPM.Note";
    }

    /// <summary>Item classes the mailbox scan sorts by.</summary>
    public static class MessageClass
    {
        public const string Calendar = "IPM.Appointment";
    }

    /// <summary>PidLidAppointmentStateFlags bits.</summary>
    [System.Flags]
    public enum CalendarStateFlags
    {
        None = 0,
        IsMeeting = 0x1,
        IsReceived = 0x2,
        IsCancelled = 0x4,
    }

    /// <summary>Delegate kinds as the exporter records them; the same names the importer
    /// (MailDelegates) looks for, so an exported delegate is found again on import.</summary>
    public static class SendAsUtils { public const string DelegateTypeExchange = MailDelegates.SendAs; }
    public static class SendOnBehalfUtils { public const string DelegateTypeExchange = MailDelegates.SendOnBehalf; }
    public static class FullAccessUtils { public const string DelegateTypeExchange = MailDelegates.FullAccess; }

    public static class ApiStatsExtensions
    {
        /// <summary>Counts one more call under the key (ExchangeService.ApiStats).</summary>
        public static void IncrementApiLogCount(this System.Collections.Concurrent.ConcurrentDictionary<string, long> stats, string key)
        {
            if (stats == null || key == null)
                return;
            stats.AddOrUpdate(key, 1, (_, count) => count + 1);
        }
    }
}
