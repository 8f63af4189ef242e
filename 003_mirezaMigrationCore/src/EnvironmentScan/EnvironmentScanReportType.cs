/*
 * Source systems an environment scan can report on. Each member has a Description attribute with
 * its display name, which System.ComponentModel reflection can read. Every value is set explicitly
 * from 0 to 16, so reordering the members does not change any member's number. A new member needs
 * an unused number, or it will collide with an existing one.
 */
using MelveVia.Grpc.Common.Models.Enums;
using System.ComponentModel;

namespace mireza.Migration.Core.EnvironmentScan
{
    public enum EnvironmentScanReportType
    {
        /// <summary>
        /// Undefined is 0, so an unset field or default(EnvironmentScanReportType) gives this
        /// member.
        /// </summary>
        [Description("Undefined")]
        Undefined = 0,
        [Description("G Suite")]
        GoogleApps = 1,
        [Description("File System")]
        FileSystem = 2,
        [Description("Box")]
        Box = 3,
        [Description("Dropbox")]
        Dropbox = 4,
        [Description("SharePoint")]
        SharePoint = 5,
        [Description("Office 365")]
        Office365 = 6,
        [Description("Microsoft Exchange")]
        Exchange = 7,
        [Description("IMAP")]
        Imap = 8,
        [Description("Consumer GMail")]
        ConsumerGmail = 9,
        [Description("Zimbra")]
        Zimbra = 10,
        [Description("IBM/Lotus Notes")]
        Notes = 11,
        [Description("PST Archive")]
        Pst = 12,
        [Description("Consumer Outlook")]
        ConsumerOutlook = 13,
        [Description("Consumer Yahoo!")]
        ConsumerYahoo = 14,
        [Description("Hosted Exchange")]
        HostedExchange = 15,
        [Description("Groupwise")]
        GroupWise = 16,
    }
}
