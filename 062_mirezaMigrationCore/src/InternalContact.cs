/*
 * Holds one contact record for a migration: flat name, phone, address and web fields, lists of
 * email and IM addresses, and lists of custom key/value, phone and address entries. Storage goes
 * through the _dbAccess object of the InternalBase base class. Save computes MD5Hash from a fixed
 * subset of fields right before storing. The lookup methods query stored entries by EmailAddress
 * and UserId. Email strings may carry a ':' suffix, and the part before the colon becomes the
 * default EmailAddress or the display-name fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NLog;
using mireza.Common;
using Newtonsoft.Json;

namespace mireza.Migration.Core
{
    public class InternalContact : InternalBase
    {
        #region private
        /// <summary>
        /// Used only by Save, to trace the serialized object.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(Constants.CommonLoggerName);
        /// <summary>
        /// Backing field for the int-typed Type property; a new contact starts as Personal.
        /// </summary>
        ContactType _type = ContactType.Personal;

        /// <summary>
        /// Backing field for FileAsMapping; starts at 0.
        /// </summary>
        int _fileMapping = 0;
        bool _isAttachment = false;
        #endregion

        #region public
        /// <summary>
        /// Plain data holder for an entry in CustomNumbers; it has no behavior or validation.
        /// </summary>
        public class CustomPhone
        {
            public string Number { get; set; }

            public string Rel { get; set; }

            public string Label { get; set; }
        }

        public class CustomValue
        {
            public string Key { get; set; }

            public string Value { get; set; }
        }

        public class CustomAddress
        {
            public string FormattedAddress { get; set; }

            public string Rel { get; set; }

            public string Label { get; set; }

            public string Street { get; set; }

            public string ExtendedAddress { get; set; }

            public string Country { get; set; }

            public string CountryCode { get; set; }

            public string PostCode { get; set; }

            public string City { get; set; }

            public string Region { get; set; }

            public string Subregion { get; set; }

            public string Neighborhood { get; set; }

            public string Pobox { get; set; }
        }

        /// <summary>
        /// Overwritten by Save with the hash from CalculateMD5Hash, so any value set beforehand is
        /// lost when saving.
        /// </summary>
        public string MD5Hash { get; set; } = string.Empty;

        /// <summary>
        /// A new contact starts at Unknown (-1) until Operation is set.
        /// </summary>
        public enum ContactOperation
        {
            Unknown = -1,
            New = 0,
            Update = 1,
            Delete = 2,
            Identical = 3
        }

        public enum ContactType
        {
            Personal = 0,
            System = 1
        }

        ContactOperation _operation = ContactOperation.Unknown;

        /// <summary>
        /// The setter casts any int without range checks, so 7 is stored as an undefined enum
        /// value. Operation also feeds into the MD5 hash.
        /// </summary>
        public int Operation { get { return ((int)_operation); } set { _operation = (ContactOperation)value; } }

        /// <summary>
        /// Like Operation, this exposes the enum as an int and casts without validation.
        /// </summary>
        public int Type { get { return ((int)_type); } set { _type = (ContactType)value; } }

        public string Department { get; set; } = string.Empty;

        public string TextBirthDay { get; set; } = string.Empty;

        public string WorkWebSite { get; set; } = string.Empty;

        public string PersonalWebSite { get; set; } = string.Empty;

        public string HomeAddress { get; set; } = string.Empty;

        public string EmailAddress { get; set; } = string.Empty;

        public string WorkAddress { get; set; } = string.Empty;

        public string OtherAddress { get; set; } = string.Empty;

        public string PagerNumber { get; set; } = string.Empty;

        public string FaxNumber { get; set; } = string.Empty;

        public string HomeFaxNumber { get; set; } = string.Empty;

        public string MobilePhoneNumber { get; set; } = string.Empty;

        public string Title { get; set; } = string.Empty;

        public string Organisation { get; set; } = string.Empty;

        public string HomePhoneNumber { get; set; } = string.Empty;

        public string HomePhoneNumber2 { get; set; } = string.Empty;

        public string OfficePhoneNumber { get; set; } = string.Empty;

        public string OfficePhoneNumber2 { get; set; } = string.Empty;

        public string VoipNumber { get; set; } = string.Empty;

        public string ForeName { get; set; } = string.Empty;

        public string PhoneticForename { get; set; } = string.Empty;

        public string SurName { get; set; } = string.Empty;

        public string PhoneticSurname { get; set; } = string.Empty;

        public string MiddleName { get; set; } = string.Empty;

        public string PhoneticMiddleName { get; set; } = string.Empty;

        public string Prefix { get; set; } = string.Empty;

        public string Postfix { get; set; } = string.Empty;

        public string Manager { get; set; } = string.Empty;

        public string Location { get; set; } = string.Empty;

        [LongText(true)]
        public string Comments { get; set; } = string.Empty;

        [LongText(true)]
        public string HtmlComments { get; set; } = string.Empty;

        public List<string> EmailAddresses { get; set; } = new List<string>();

        public List<string> ImAddresses { get; set; } = new List<string>();

        public string AddressBook { get; set; } = string.Empty;

        /// <summary>
        /// Defaults to DateTimeUtility.EpochTime rather than DateTime.MinValue. The hash uses
        /// TextBirthDay, not this value.
        /// </summary>
        public DateTime RawBirthday { get; set; } = DateTimeUtility.EpochTime;

        public string Profession { get; set; } = string.Empty;

        public string HomeAddressStreet { get; set; } = string.Empty;

        public string HomeAddressCity { get; set; } = string.Empty;

        public string HomeAddressState { get; set; } = string.Empty;

        public string HomeAddressCountry { get; set; } = string.Empty;

        public string HomeAddressPostCode { get; set; } = string.Empty;

        public string WorkAddressStreet { get; set; } = string.Empty;

        public string WorkAddressCity { get; set; } = string.Empty;

        public string WorkAddressState { get; set; } = string.Empty;

        public string WorkAddressCountry { get; set; } = string.Empty;

        public string WorkAddressPostCode { get; set; } = string.Empty;

        public string OtherAddressStreet { get; set; } = string.Empty;

        public string OtherAddressCity { get; set; } = string.Empty;

        public string OtherAddressState { get; set; } = string.Empty;

        public string OtherAddressCountry { get; set; } = string.Empty;

        public string OtherAddressPostCode { get; set; } = string.Empty;

        public string Assistant { get; set; } = string.Empty;

        public string AssistantEmail { get; set; } = string.Empty;

        public string Spouse { get; set; } = string.Empty;

        public DateTime Anniversary { get; set; } = DateTimeUtility.EpochTime;

        public string Nickname { get; set; } = string.Empty;

        public string MaidenName { get; set; } = string.Empty;

        public string OtherPhoneNumber { get; set; } = string.Empty;

        public string CompanyPhoneNumber { get; set; } = string.Empty;

        public string CarPhoneNumber { get; set; } = string.Empty;

        public string CallbackPhoneNumber { get; set; } = string.Empty;

        public string AssistantPhoneNumber { get; set; } = string.Empty;

        /// <summary>
        /// Sets the default address before appending. The full string, including any ':' suffix, is
        /// always added to EmailAddresses, even when it is already present.
        /// </summary>
        public void AddEmailAddress(string address, bool defaultAddress)
        {
            if (defaultAddress)
                AddDefaultAddress(address);

            EmailAddresses.Add(address);
        }

        public void AddDefaultAddress(string address)
        {
            string[] parts = address.Split(':');

            if (parts.Length >= 2)
                EmailAddress = parts[0];
        }



        public string DisplayName { get; set; } = string.Empty;

        public string FileAs { get; set; } = string.Empty;

        public int FileAsMapping { get { return _fileMapping; } set { _fileMapping = value; } }

        public bool IsAttachment { get { return _isAttachment; } set { _isAttachment = value; } }

        [LongText(true)]
        public List<CustomPhone> CustomNumbers { get; set; } = new List<CustomPhone>();

        [LongText(true)]
        public List<CustomValue> CustomValues { get; set; } = new List<CustomValue>();

        [LongText(true)]
        public List<CustomAddress> CustomAddresses { get; set; } = new List<CustomAddress>();

        [LongText(true)]
        public List<CustomValue> CustomRelations { get; set; } = new List<CustomValue>();

        [LongText(true)]
        public List<CustomValue> CustomUrls { get; set; } = new List<CustomValue>();

        [LongText(true)]
        public List<CustomValue> CustomEvents { get; set; } = new List<CustomValue>();

        /// <summary>
        /// Marked not persistable because it is derived from CustomAddresses; a null list counts as
        /// having none.
        /// </summary>
        [NotPersistableAttribute]
        public bool HasCustomAddresses { get { return ((CustomAddresses != null) && (CustomAddresses.Count > 0)); } }

        [NotPersistableAttribute]
        public bool HasCustomValues { get { return ((CustomValues != null) && (CustomValues.Count > 0)); } }

        [NotPersistableAttribute]
        public bool HasCustomNumbers { get { return ((CustomNumbers != null) && (CustomNumbers.Count > 0)); } }
        #endregion
        #region constructor
        /// <summary>
        /// Passes null as the third base-constructor argument.
        /// </summary>
        public InternalContact(Configuration configuration, string userId) : base(configuration, userId, null)
        {

        }
        #endregion
        #region public methods



        /// <summary>
        /// Matches the stored EmailAddress field, which holds the default address, not the
        /// EmailAddresses list, and filters by UserId. It returns the Id of the first entry in the
        /// order GetEntries yields, or null when nothing matches.
        /// </summary>
        public string LocateFromEmailAddress(string userName, string address)
        {
            TableEntry[] entries = _dbAccess.GetEntries(nameof(EmailAddress), address, nameof(UserId), userName);

            if (entries.Length > 0)
                return entries[0].Id;

            return null;
        }

        /// <summary>
        /// Same query as LocateFromEmailAddress, but it returns every matching Id, or an empty
        /// list.
        /// </summary>
        public List<string> LocateAllFromEmailAddress(string userName, string address)
        {
            return _dbAccess.GetEntries(nameof(EmailAddress), address, nameof(UserId), userName).Select(o => o.Id).ToList();
        }

        /// <summary>
        /// Joins Prefix, ForeName, MiddleName, SurName and Postfix with single spaces and skips
        /// empty parts, so Prefix "Dr." and SurName "X" give "Dr. X". If no name part is set, it
        /// falls back in order to EmailAddress, then to the first EmailAddresses entry, then to a
        /// fixed placeholder.
        /// </summary>
        public string BuildDisplayName()
        {
            StringBuilder b = new StringBuilder();

            if (!String.IsNullOrEmpty(Prefix))
                b.Append(Prefix);

            if (!String.IsNullOrEmpty(ForeName))
            {
                if (b.Length > 0)
                    b.Append(' ');
                b.Append(ForeName);
            }

            if (!String.IsNullOrEmpty(MiddleName))
            {
                if (b.Length > 0)
                    b.Append(' ');

                b.Append(MiddleName);
            }

            if (!String.IsNullOrEmpty(SurName))
            {
                if (b.Length > 0)
                    b.Append(' ');

                b.Append(SurName);
            }

            if (!String.IsNullOrEmpty(Postfix))
            {
                if (b.Length > 0)
                    b.Append(' ');
                b.Append(Postfix);
            }

            // A null EmailAddress appends nothing, so the next fallback still runs.
            if (b.Length == 0)
                b.Append(EmailAddress);

            if ((b.Length == 0) && (EmailAddresses.Count > 0))
            {
                string[] name = EmailAddresses[0].Split(':');

                if (name.Length == 2)
                    b.Append(name[0]);
            }

            // Guarantees the result is never empty.
            if (b.Length == 0)
                b.Append("<unbekannt>");

            return b.ToString();
        }

        /// <summary>
        /// Concatenates selected fields without separators and hashes the result. Fields not
        /// appended here, such as ForeName, SurName, the split address parts, RawBirthday and all
        /// Custom lists, do not affect the hash.
        /// </summary>
        private string CalculateMD5Hash()
        {
            // Build a long string of data
            StringBuilder b = new StringBuilder();

            b.Append(TextBirthDay);
            b.Append(Comments);
            b.Append(Department);
            b.Append(DisplayName);
            b.Append(EmailAddress);
            // A null list is treated as empty, so joining never throws; entries are separated by
            // ';' in list order.
            b.Append(string.Join(";", EmailAddresses ?? new List<string>()));
            b.Append(FaxNumber);
            b.Append(HomeAddress);
            b.Append(HomeFaxNumber);
            b.Append(HomePhoneNumber);
            b.Append(string.Join(";", ImAddresses ?? new List<string>()));
            b.Append(MobilePhoneNumber);
            b.Append(OfficePhoneNumber);
            // Appended as its int value, for example "-1" for Unknown, so the same data with a
            // different Operation hashes differently.
            b.Append(Operation);
            b.Append(Organisation);
            b.Append(PagerNumber);
            b.Append(PersonalWebSite);
            b.Append(Title);
            b.Append(WorkAddress);
            b.Append(WorkWebSite);

            return StringUtil.MD5(b.ToString(), true);
        }

        /// <summary>
        /// The hash is computed first so the stored MD5Hash matches the field values at this
        /// moment. Serialization for tracing runs only when trace logging is enabled, which avoids
        /// the JSON cost otherwise. The result is whatever _dbAccess.Save returns.
        /// </summary>
        public override bool Save(bool allowUpdate)
        {
            MD5Hash = CalculateMD5Hash();

            if (logger.IsTraceEnabled)
                logger.Trace("Save-Object:{0}", JsonConvert.SerializeObject(this));

            return _dbAccess.Save(this, allowUpdate, null);
        }

        /// <summary>
        /// Calls Save with allowUpdate set to false.
        /// </summary>
        public override bool Save()
        {
            return Save(false);
        }


        /// <summary>
        /// Fills this instance from the stored entry with the given id. MD5Hash keeps its loaded
        /// value and is not recomputed here.
        /// </summary>
        public override bool Load(string id)
        {
            return _dbAccess.Load(this, id);
        }

        #endregion
    }
}
