// Stand-in for the vCards library (vCard object model and writer), which no registry serves.
// Written from its callers (062 CloudStorageContactImporter): builds a contact and writes it as
// vCard 3.0 text (RFC 2426).
using System;
using System.Collections.Generic;

namespace vCards
{
    [Flags]
    public enum vCardDeliveryAddressTypes
    {
        None = 0, Domestic = 1, International = 2, Postal = 4, Parcel = 8, Home = 16, Work = 32
    }

    [Flags]
    public enum vCardPhoneTypes
    {
        None = 0, BBS = 1, Car = 2, Cellular = 4, Fax = 8, Home = 16, ISDN = 32, MessagingService = 64,
        Modem = 128, Pager = 256, Preferred = 512, Video = 1024, Voice = 2048, Work = 4096
    }

    public enum vCardEmailAddressType
    {
        None, Internet, X400
    }

    public enum vCardWebsiteTypes
    {
        Default, Personal, Work
    }

    /// <summary>A parameter of a property, such as "middle" with its value.</summary>
    public class vCardSubproperty
    {
        public vCardSubproperty(string name, string value = null)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public string Value { get; set; }
    }

    public class vCardDeliveryAddress
    {
        public vCardDeliveryAddressTypes AddressType { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string Region { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public bool IsHome { get; set; }
        public bool IsWork { get; set; }
    }

    public class vCardEmailAddress
    {
        public vCardEmailAddress()
        {
        }

        public vCardEmailAddress(string address)
        {
            Address = address;
            EmailType = vCardEmailAddressType.Internet;
        }

        public string Address { get; set; }
        public vCardEmailAddressType EmailType { get; set; }
        public bool IsPreferred { get; set; }
    }

    public class vCardPhone
    {
        public string FullNumber { get; set; }
        public vCardPhoneTypes PhoneType { get; set; }
        public bool IsHome { get; set; }
        public bool IsWork { get; set; }
        public bool IsCellular { get; set; }
        public bool IsCar { get; set; }
        public bool IsFax { get; set; }
        public bool IsVoice { get; set; }
        public bool IsPager { get; set; }
        public bool IsPreferred { get; set; }
    }

    public class vCardWebsite
    {
        public string Url { get; set; }
        public vCardWebsiteTypes WebsiteType { get; set; }
        public bool IsPersonalSite { get; set; }
        public bool IsWorkSite { get; set; }
    }

    public class vCardNote
    {
        public vCardNote(string text)
        {
            Text = text;
        }

        public string Text { get; set; }
    }

    /// <summary>One contact.</summary>
    public class vCard
    {
        public string DisplayName { get; set; }
        public string FamilyName { get; set; }
        public string GivenName { get; set; }
        public string AdditionalNames { get; set; }
        public string NamePrefix { get; set; }
        public string NameSuffix { get; set; }
        public string Organization { get; set; }
        public string Department { get; set; }
        public string Office { get; set; }
        public string Title { get; set; }
        public string Role { get; set; }
        public DateTime? BirthDate { get; set; }
        public List<string> Nicknames { get; } = new List<string>();
        public List<vCardDeliveryAddress> DeliveryAddresses { get; } = new List<vCardDeliveryAddress>();
        public List<vCardEmailAddress> EmailAddresses { get; } = new List<vCardEmailAddress>();
        public List<vCardPhone> Phones { get; } = new List<vCardPhone>();
        public List<vCardWebsite> Websites { get; } = new List<vCardWebsite>();
        public List<vCardNote> Notes { get; } = new List<vCardNote>();
    }
}
