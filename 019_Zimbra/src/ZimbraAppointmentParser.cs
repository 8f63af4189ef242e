/*
 * Turns one Zimbra calendar item into one item per iCalendar event in its content.
 * ParseAppointments first asks the service about the item and treats it as a bundle when the XML
 * reply holds any "s" element in the Zimbra namespace. A bundle is read from MIME part 1;
 * otherwise, or if that read fails, the whole MIME content is read instead. ParseCalendarContent
 * then splits the text into per-event copies of the source item's metadata.
 */
using Chilkat;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Zimbra;
using NLog;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

/// <summary>
/// Zimbra Calendar
/// </summary>
internal sealed class ZimbraAppointmentParser : ExporterItemBase
{
    /// <summary>
    /// Used only for the bundle check in ParseAppointments; the MIME reads go through
    /// GetZimbraMimeContent.
    /// </summary>
    private ZimbraService _service;

    public ZimbraAppointmentParser(Configuration configuration, ZimbraItem item, UserConfiguration configUser, ZimbraFolder folder, ZimbraRestClient serviceMessageExporter, ZimbraService service) : base(configuration, item, configUser, folder, serviceMessageExporter)
    {
        _service = service;
    }

    #region logging

    private static Logger Logger
    {
        get { return LogManager.GetLogger("ItemMessageExtendedCalendar"); }
    }
    #endregion

    /// <summary>
    /// itemAttachments is replaced only when the bundle path yields non-empty content and its
    /// attachments load; otherwise the caller's list is left as passed in. Throws if neither path
    /// produces content.
    /// </summary>
    public List<ZimbraItem> ParseAppointments(ref List<ItemAttachment> itemAttachments)
    {
        string content = null;
        bool isBag = false;
        try
        {
            var xeResponse = XDocument.Parse(_service.GetMailboxSize(ZimbraSoap.GetSoapUrl(_configuration, _configuration.ZimbraServerAddress), _item.Id));

            // One matching element is enough to mark a bundle, so the loop stops at the first
            // match.
            foreach (var xeInstance in xeResponse.Descendants(ZimbraFolder.ZimbraNamespace + "s"))
            {
                isBag = true;
                break;
            }
        }
        catch (Exception ex)
        {
            //Not bundled
            Logger.Warn("Zimbra Bag Appointment Content Error (Safe): " + _messageId + " - " + ex.Message + ". Processing as single appointment.");
        }
        if (isBag)
        {
            try
            {
                Mime appointment = MimeUtils.GetMimeObject(GetZimbraMimeContent(1));

                content = MimeUtils.GetAppointmentContent(appointment);
                // Throwing here lands in the catch below and leaves content empty, so the fallback
                // then reads the full MIME content.
                if (String.IsNullOrEmpty(content))
                {
                    throw new ZimbraExporterException("Zimbra Multiple Appointment is Empty.");
                }
                Logger.Debug("Read Content:" + Environment.NewLine + content);

                itemAttachments = MimeUtils.GetAttachments(appointment);
            }
            catch (Exception ex)
            {
                Logger.Warn("Multiple Expand Appointment: " + _messageId + " - " + ex.Message + ". Normal message attachments.");
            }
        }

        //Fallback
        if (String.IsNullOrEmpty(content))
        {
            try
            {
                // Also reached when the bundle read succeeded but gave empty content. Failures are
                // logged and rethrown because no other source is left.
                content = GetZimbraMimeContent(null);
                Logger.Trace("Read Content:" + Environment.NewLine + content);
            }
            catch (Exception ex)
            {
                Logger.Warn("Multiple Normal Appointment: " + _messageId + " - " + ex.Message);
                throw;
            }
        }

        if (String.IsNullOrEmpty(content))
        {
            throw new ZimbraExporterException("Zimbra Multiple Appointment Normal Content is Empty.");
        }

        return ParseCalendarContent(content);
    }

    /// <summary>
    /// Generates a list of dummy Zimbra messages
    /// </summary>
    /// <param name="rawContent"></param>
    /// <returns></returns>
    private List<ZimbraItem> ParseCalendarContent(string rawContent)
    {
        ICalParser parser = new ICalParser();
        int i;
        List<ZimbraItem> calendar = new List<ZimbraItem>();
        List<ICalEvent> events = parser.ParseICalEvents(rawContent);

        string postfix = String.Empty;

        i = 0;
        foreach (ICalEvent ev in events)
        {
            // The first event keeps the source Id. Later events get the separator plus their
            // position: three events on item X give X, X+sep+2 and X+sep+3, never a suffix of 1.
            if (i++ > 0)
            {
                postfix = HybridSet<string>.ID_SEPERATOR + i;
            }
            calendar.Add(new ZimbraItem()
            {
                Date = _item.Date,
                Id = _item.Id + postfix,
                IsRead = _item.IsRead,
                MessageType = _item.MessageType,
                Subject = _item.Subject,
                Tags = _item.Tags,
                Uid = _item.Uid,
                Content = ev.Content
            });
        }
        return calendar;
    }
}
