// Stand-in for Independentsoft.Exchange (EWS client): responses and the service's error.
using System;
using System.Collections.Generic;

namespace Independentsoft.Exchange
{
    public enum ResponseClass { Success, Warning, Error }

    /// <summary>The outcome a response reports; other errors are thrown as ServiceRequestException.</summary>
    public enum ResponseCode { NoError, ItemNotFound, Error }

    public class Response
    {
        public ResponseClass ResponseClass { get; set; } = ResponseClass.Success;
        public ResponseCode ResponseCode { get; set; } = ResponseCode.NoError;
        public string Message { get; set; }
    }

    public class FindItemResponse : Response
    {
        public IList<Item> Items { get; set; } = new List<Item>();
        public bool IncludesLastItemInRange { get; set; } = true;
        public int IndexedPagingOffset { get; set; }
        public int TotalItemsInView { get; set; }
    }

    public class FindFolderResponse : Response
    {
        public IList<Folder> Folders { get; set; } = new List<Folder>();
        public bool IncludesLastItemInRange { get; set; } = true;
        public int IndexedPagingOffset { get; set; }
        public int TotalItemsInView { get; set; }
    }

    public class ItemInfoResponse : Response
    {
        public ItemInfoResponse() { }
        public ItemInfoResponse(ItemId itemId) { ItemId = itemId; }
        public ItemId ItemId { get; set; }
        public IList<Item> Items { get; set; } = new List<Item>();
    }

    public class CreateAttachmentResponse : Response
    {
        public AttachmentId AttachmentId { get; set; }
    }

    public class Resolution
    {
        public Mailbox Mailbox { get; set; }
        public Contact Contact { get; set; }
    }

    public class ResolveNamesResponse : Response
    {
        public IList<Resolution> Resolutions { get; set; } = new List<Resolution>();
        public int TotalItemsInView => Resolutions.Count;
        public bool IncludesLastItemInRange { get; set; } = true;
    }

    public class DelegateUserResponse : Response
    {
        public IList<DelegateUser> DelegateUsers { get; set; } = new List<DelegateUser>();
    }

    public class DelegateResponse : Response
    {
        public IList<DelegateUser> DelegateUsers { get; set; } = new List<DelegateUser>();
        public IList<DelegateUserResponse> DelegateUserResponses { get; set; } = new List<DelegateUserResponse>();
    }

    public class ExpandDistributionListResponse : Response
    {
        public IList<Mailbox> Mailboxes { get; set; } = new List<Mailbox>();
    }

    public class OutOfOfficeResponse : Response
    {
        public OutOfOffice OutOfOffice { get; set; }
        public ExternalAudience ExternalAudience => OutOfOffice?.ExternalAudience ?? ExternalAudience.None;
    }

    public class GetUserConfigurationResponse : Response
    {
        public UserConfiguration UserConfiguration { get; set; }
    }

    public class GetServerTimeZonesResponse : Response
    {
        public IList<TimeZoneDefinition> TimeZoneDefinitions { get; set; } = new List<TimeZoneDefinition>();
    }

    public class GetRoomListsResponse : Response
    {
        public IList<Mailbox> RoomLists { get; set; } = new List<Mailbox>();
    }

    public class GetRoomsResponse : Response
    {
        public IList<Mailbox> Rooms { get; set; } = new List<Mailbox>();
    }

    public class GetRulesResponse : Response
    {
        public IList<Rule> Rules { get; set; } = new List<Rule>();
        public bool OutlookRuleBlobExists { get; set; }
    }

    public class RuleOperationResponse : Response
    {
        public IList<string> RuleIds { get; set; } = new List<string>();
    }

    /// <summary>An error the server answers with; ResponseCode names it ("ErrorFolderNotFound").</summary>
    public class ServiceRequestException : Exception
    {
        public ServiceRequestException() { }
        public ServiceRequestException(string message) : base(message) { }
        public ServiceRequestException(string message, string responseCode) : base(message) { ResponseCode = responseCode; }
        public ServiceRequestException(string message, Exception innerException) : base(message, innerException) { }
        public string ResponseCode { get; set; }
        public string PrimarySmtpAddress { get; set; }
        public string XmlMessage { get; set; }
        public string RequestBody { get; set; }
    }
}
