/*
 * Converts contacts in both directions for an Exchange Web Services migration: Exchange contacts
 * or directory mailboxes become InternalContact records, and an InternalContact becomes a
 * ContactImportMessage carrying a new Exchange contact. An email address that does not validate
 * once any prefix is stripped is looked up through the service's ResolveName call. The address is
 * taken first from a returned contact's candidate list, then by fetching a returned mailbox's
 * contact, and GeneratePrimaryAddress picks it using the configured preferred role. Addresses pass
 * between the two sides as 'address:flag' strings, where the flag marks the primary one, and the
 * reverse mapping reads them back by list position into Email1 to Email3. Every helper is static
 * and shares one logger; the wrapped contact is the only instance field declared here.
 */
using mireza.Migration.Core;
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ExchangeService = mireza.Migration.ExchangeWS.ExchangeService;
using Contact = Independentsoft.Exchange.Contact;
using Mailbox = Independentsoft.Exchange.Mailbox;
using mireza.Common;
using Independentsoft.Exchange;
using System.Text.RegularExpressions;
using mireza.Migration.ExchangeWS;
using PhoneNumber = Independentsoft.Exchange.PhoneNumber;

namespace mireza.Migration.ExchangeWS
{
    /// <summary>
    /// Import message whose payload is an Exchange contact; the id and try count go to the base
    /// class.
    /// </summary>
    internal sealed class ContactImportMessage : ImportMessageBase
    {
        /// <summary>
        /// The Exchange contact to import; it is null until SetExchangeContact runs, which
        /// ToExchangeContact does right after construction, so every message it returns carries a
        /// contact.
        /// </summary>
        private Independentsoft.Exchange.Contact _api_contact;

        /// <summary>
        /// ToExchangeContact passes the internal contact's Id as id and 0 as tries.
        /// </summary>
        public ContactImportMessage(string id, int tries) : base(id, tries) { }

        /// <summary>
        /// One named logger shared by all static methods: resolution steps log at Debug,
        /// other-address discovery at Trace, and failed lookups at Warn.
        /// </summary>
        private readonly static NLog.Logger logger = NLog.LogManager.GetLogger("ImportContact");

        /// <summary>
        /// Returns the same instance on each call, which lets ToExchangeContact fill fields in
        /// place through repeated calls.
        /// </summary>
        public Independentsoft.Exchange.Contact GetExchangeContact()
        {
            return _api_contact;
        }
        /// <summary>
        /// Replaces the wrapped contact; fields already written through GetExchangeContact stay on
        /// the old object.
        /// </summary>
        public void SetExchangeContact(Independentsoft.Exchange.Contact value)
        {
            _api_contact = value;
        }
        #region Generates the o365 unique ID
        /// <summary>
        /// Builds an internal contact id by joining 'EWSUID', the Exchange item id and the user key
        /// with colons, e.g. id 'X1' and key 'K' give 'EWSUID:X1:K'.
        /// </summary>
        public static string FormatContactId(string id, string exportUserEmailAddress) { return string.Format("EWSUID:{0}:{1}", id, exportUserEmailAddress); }

        #endregion

        /// <summary>
        /// Converts an Exchange contact to an internal contact ready for import
        /// </summary>
        public static mireza.Migration.Core.InternalContact CreateInternalContact(Configuration configuration, ExchangeService exchangeService, Contact contact, string userIdKey, bool bulk)
        {
            // A contact with no ItemId gets an empty Id instead of a formatted one.
            string id = null == contact.ItemId ? string.Empty : FormatContactId(contact.ItemId.Id, userIdKey);
            // No GAL mailbox is passed, so MapContactFields adds no directory address and its
            // display-name fallback skips the mailbox name.
            return MapContactFields(configuration, exchangeService, contact, null, userIdKey, id, bulk);
        }

        /// <summary>
        /// Converts a directory mailbox to an internal contact ready for import
        /// </summary>
        public static mireza.Migration.Core.InternalContact CreateInternalContactFromMailbox(Configuration configuration
            , ExchangeService exchangeService
            , Mailbox mailbox
            , string userIdKey
            , string id
            , bool bulk)
        {

            logger.Debug("InternalContact(Mailbox)(" + id + ")" + mailbox.EmailAddress);

            // Only Id and DisplayName come from the mailbox; every other field keeps its
            // InternalContact default.
            var internalContact = new mireza.Migration.Core.InternalContact(configuration, userIdKey)
            {
                Id = id,
                DisplayName = mailbox.Name
            };

            // The mailbox address is used as is when it validates after prefix stripping;
            // otherwise it goes through ResolveName, and the result can be null.
            var email = resolveContactEmailAddress(configuration.ExchangeWsPrimaryContactType, exchangeService, mailbox.EmailAddress, userIdKey, 0);

            logger.Debug("\tGAL Email Address for (" + mailbox.EmailAddress + "):" + email);

            // An address that fails validation is dropped, leaving this contact with no email at
            // all.
            if (StringUtil.IsValidEmail(email))
            {
                // GAL items are always best quality
                internalContact.AddEmailAddress(string.Format("{0}:{1}", email, true), true);
            }
            return internalContact;
        }
        /// <summary>
        /// Converts an Exchange contact to an internal contact ready for import
        /// </summary>
        public static mireza.Migration.Core.InternalContact MapContactFields(Configuration configuration
            , ExchangeService exchangeService, Contact contact, Mailbox gal, string userIdKey, string id, bool bulk)
        {
            logger.Debug("InternalContact(" + id);

            // Each field below is copied only when its source is non-empty, so InternalContact
            // defaults survive for missing data.
            var internalContact = new mireza.Migration.Core.InternalContact(configuration, userIdKey)
            {
                Id = id
            };


            // The flat name fields are read first so the CompleteName block below can overwrite
            // any of them with a non-empty part.
            if (!string.IsNullOrEmpty(contact.GivenName)) internalContact.ForeName = contact.GivenName;
            if (!string.IsNullOrEmpty(contact.Surname)) internalContact.SurName = contact.Surname;
            if (!string.IsNullOrEmpty(contact.MiddleName)) internalContact.MiddleName = contact.MiddleName;
            if (!string.IsNullOrEmpty(contact.Generation)) internalContact.Postfix = contact.Generation;
            if (!string.IsNullOrEmpty(contact.Nickname)) internalContact.Nickname = contact.Nickname;

            if (contact.CompleteName != null)
            {
                // defualt to complete name where available as I've seen several examples of GivenName, Surname 
                // being missing but the data being in CompleteName
                if (!string.IsNullOrEmpty(contact.CompleteName.FirstName)) internalContact.ForeName = contact.CompleteName.FirstName;
                if (!string.IsNullOrEmpty(contact.CompleteName.LastName)) internalContact.SurName = contact.CompleteName.LastName;
                if (!string.IsNullOrEmpty(contact.CompleteName.MiddleName)) internalContact.MiddleName = contact.CompleteName.MiddleName;
                if (!string.IsNullOrEmpty(contact.CompleteName.Suffix)) internalContact.Postfix = contact.CompleteName.Suffix;
                // Title exists only on CompleteName, so Prefix is set only when CompleteName is
                // present.
                if (!string.IsNullOrEmpty(contact.CompleteName.Title)) internalContact.Prefix = contact.CompleteName.Title;
                if (!string.IsNullOrEmpty(contact.CompleteName.Nickname)) internalContact.Nickname = contact.CompleteName.Nickname;
            }

            // Plain comments come from the first non-empty source: BodyPlainText, then
            // BodyHtmlText stripped of markup, then Body.Text according to its type; a Body of any
            // other type leaves Comments unset.
            if (!string.IsNullOrEmpty(contact.BodyPlainText)) internalContact.Comments = contact.BodyPlainText;
            else
            if (!string.IsNullOrEmpty(contact.BodyHtmlText))
                internalContact.Comments = StringUtil.StripHtmlAgility(contact.BodyHtmlText);
            else
            if (contact.Body != null && !string.IsNullOrEmpty(contact.Body.Text))
            {
                if (contact.Body.Type == BodyType.Text) internalContact.Comments = contact.Body.Text;
                else
                if (contact.Body.Type == BodyType.Html) internalContact.Comments = StringUtil.StripHtmlAgility(contact.Body.Text);
            }

            // HtmlComments is kept separately so ToExchangeContact can restore an HTML body; it
            // comes from BodyHtmlText or an HTML-typed Body and stays unset for text-only
            // contacts.
            if (!string.IsNullOrEmpty(contact.BodyHtmlText))
                internalContact.HtmlComments = contact.BodyHtmlText;
            else
            if (contact.Body != null && !string.IsNullOrEmpty(contact.Body.Text) && contact.Body.Type == BodyType.Html)
                internalContact.HtmlComments = contact.Body.Text;


            if (!string.IsNullOrEmpty(contact.Profession)) internalContact.Profession = contact.Profession;

            // DateTime.MinValue is read as no birthday, so RawBirthday and TextBirthDay keep their
            // defaults.
            if (contact.Birthday != DateTime.MinValue)
            {
                internalContact.RawBirthday = contact.Birthday;
                // A fixed en-US culture keeps the formatted text the same whatever the machine's
                // locale.
                internalContact.TextBirthDay = contact.Birthday
                                                 .ToString(DateTimeUtility.DefaultDateTimeFormat,
                                                           new CultureInfo("en-US"));
            }

            // Work, other and home addresses are copied piece by piece, the combined string and
            // each part checked on its own, so any subset may end up set.
            if (!string.IsNullOrEmpty(contact.BusinessAddress)) internalContact.WorkAddress = contact.BusinessAddress;
            if (!string.IsNullOrEmpty(contact.BusinessAddressStreet)) internalContact.WorkAddressStreet = contact.BusinessAddressStreet;
            if (!string.IsNullOrEmpty(contact.BusinessAddressCity)) internalContact.WorkAddressCity = contact.BusinessAddressCity;
            if (!string.IsNullOrEmpty(contact.BusinessAddressState)) internalContact.WorkAddressState = contact.BusinessAddressState;
            if (!string.IsNullOrEmpty(contact.BusinessAddressCountry)) internalContact.WorkAddressCountry = contact.BusinessAddressCountry;
            if (!string.IsNullOrEmpty(contact.BusinessAddressPostalCode)) internalContact.WorkAddressPostCode = contact.BusinessAddressPostalCode;

            if (!string.IsNullOrEmpty(contact.OtherAddress)) internalContact.OtherAddress = contact.OtherAddress;
            if (!string.IsNullOrEmpty(contact.OtherAddressStreet)) internalContact.OtherAddressStreet = contact.OtherAddressStreet;
            if (!string.IsNullOrEmpty(contact.OtherAddressCity)) internalContact.OtherAddressCity = contact.OtherAddressCity;
            if (!string.IsNullOrEmpty(contact.OtherAddressState)) internalContact.OtherAddressState = contact.OtherAddressState;
            if (!string.IsNullOrEmpty(contact.OtherAddressCountry)) internalContact.OtherAddressCountry = contact.OtherAddressCountry;
            if (!string.IsNullOrEmpty(contact.OtherAddressPostalCode)) internalContact.OtherAddressPostCode = contact.OtherAddressPostalCode;

            if (!string.IsNullOrEmpty(contact.HomeAddress)) internalContact.HomeAddress = contact.HomeAddress;
            if (!string.IsNullOrEmpty(contact.HomeAddressStreet)) internalContact.HomeAddressStreet = contact.HomeAddressStreet;
            if (!string.IsNullOrEmpty(contact.HomeAddressCity)) internalContact.HomeAddressCity = contact.HomeAddressCity;
            if (!string.IsNullOrEmpty(contact.HomeAddressState)) internalContact.HomeAddressState = contact.HomeAddressState;
            if (!string.IsNullOrEmpty(contact.HomeAddressCountry)) internalContact.HomeAddressCountry = contact.HomeAddressCountry;
            if (!string.IsNullOrEmpty(contact.HomeAddressPostalCode)) internalContact.HomeAddressPostCode = contact.HomeAddressPostalCode;


            // As with the birthday, MinValue marks an unset anniversary.
            if (contact.WeddingAnniversary != DateTime.MinValue)
                internalContact.Anniversary = contact.WeddingAnniversary;

            if (!string.IsNullOrEmpty(contact.SpouseName)) internalContact.Spouse = contact.SpouseName;
            if (!string.IsNullOrEmpty(contact.AssistantName)) internalContact.Assistant = contact.AssistantName;
            if (!string.IsNullOrEmpty(contact.JobTitle)) internalContact.Title = contact.JobTitle;
            if (!string.IsNullOrEmpty(contact.Department)) internalContact.Department = contact.Department;
            if (!string.IsNullOrEmpty(contact.Manager)) internalContact.Manager = contact.Manager;
            if (!string.IsNullOrEmpty(contact.OfficeLocation)) internalContact.Location = contact.OfficeLocation;
            if (!string.IsNullOrEmpty(contact.CompanyName)) internalContact.Organisation = contact.CompanyName;

            // Phone numbers map one to one, each copied only when non-empty.
            if (!string.IsNullOrEmpty(contact.BusinessPhone)) internalContact.OfficePhoneNumber = null != contact.BusinessPhone ? contact.BusinessPhone : null;
            if (!string.IsNullOrEmpty(contact.BusinessPhone2)) internalContact.OfficePhoneNumber2 = null != contact.BusinessPhone2 ? contact.BusinessPhone2 : null;
            if (!string.IsNullOrEmpty(contact.BusinessFax)) internalContact.FaxNumber = null != contact.BusinessFax ? contact.BusinessFax : null;
            if (!string.IsNullOrEmpty(contact.HomePhone)) internalContact.HomePhoneNumber = null != contact.HomePhone ? contact.HomePhone : null;
            if (!string.IsNullOrEmpty(contact.HomePhone2)) internalContact.HomePhoneNumber2 = null != contact.HomePhone2 ? contact.HomePhone2 : null;
            if (!string.IsNullOrEmpty(contact.HomeFax)) internalContact.HomeFaxNumber = null != contact.HomeFax ? contact.HomeFax : null;
            if (!string.IsNullOrEmpty(contact.MobilePhone)) internalContact.MobilePhoneNumber = null != contact.MobilePhone ? contact.MobilePhone : null;
            if (!string.IsNullOrEmpty(contact.Pager)) internalContact.PagerNumber = null != contact.Pager ? contact.Pager : null;
            if (!string.IsNullOrEmpty(contact.OtherPhone)) internalContact.OtherPhoneNumber = null != contact.OtherPhone ? contact.OtherPhone : null;
            if (!string.IsNullOrEmpty(contact.CallbackPhone)) internalContact.CallbackPhoneNumber = null != contact.CallbackPhone ? contact.CallbackPhone : null;
            if (!string.IsNullOrEmpty(contact.AssistantPhone)) internalContact.AssistantPhoneNumber = null != contact.AssistantPhone ? contact.AssistantPhone : null;
            if (!string.IsNullOrEmpty(contact.CarPhone)) internalContact.CarPhoneNumber = null != contact.CarPhone ? contact.CarPhone : null;
            if (!string.IsNullOrEmpty(contact.CompanyPhone)) internalContact.CompanyPhoneNumber = null != contact.CompanyPhone ? contact.CompanyPhone : null;

            if (!string.IsNullOrEmpty(contact.BusinessHomePage)) internalContact.WorkWebSite = contact.BusinessHomePage;

            #region Other Email Addresses

            // The extended other-address list is only written to the trace log here; the addresses
            // actually added come from the GAL mailbox and Email1 to Email3 below.
            var addresses = GetOtherEmailAddresses(contact);

            if (null != addresses && addresses.Count > 0)
            {
                logger.Trace(string.Format("Found \"other\" email addresses in the extended properties collection:{0}", addresses.Count));

                foreach (var add in addresses) logger.Trace("    " + add);
            }


            // Tracks whether the primary slot is still free: the first valid address among GAL,
            // Email1, Email2 and Email3 is flagged True and every later one False. With no GAL
            // mailbox, an invalid Email1 and valid Email2 and Email3, Email2 is stored as
            // 'addr:True' and Email3 as 'addr:False'.
            var primary = true;

            #region gal email address
            if (null != gal && !string.IsNullOrEmpty(gal.EmailAddress))
            {
                // Index 0 marks the GAL source; the result can be null when neither lookup
                // strategy finds an address.
                var ge = resolveContactEmailAddress(configuration.ExchangeWsPrimaryContactType, exchangeService, gal.EmailAddress, userIdKey, 0);

                logger.Debug("\tGAL Email Address for (" + gal.EmailAddress + "):" + ge);

                if (StringUtil.IsValidEmail(ge))
                {
                    // Nothing has been added before the GAL address, so it is always the primary
                    // one.
                    internalContact.AddEmailAddress(string.Format("{0}:{1}", ge, true), true);
                    primary = false;
                }
            }
            #endregion        

            #region extra email address 1
            if (!string.IsNullOrEmpty(contact.Email1Address))
            {
                // The stored value may carry a prefix or be in a non-SMTP form;
                // resolveContactEmailAddress reduces it to a plain address or null.
                var fe = resolveContactEmailAddress(configuration.ExchangeWsPrimaryContactType, exchangeService, contact.Email1Address, userIdKey, 1);

                logger.Debug("Email1 for (" + contact.Email1Address + "):" + fe);

                if (StringUtil.IsValidEmail(fe))
                {
                    internalContact.AddEmailAddress(string.Format("{0}:{1}", fe, primary), primary);
                    primary = false;
                }
            }
            #endregion

            #region extra email address 2
            if (!string.IsNullOrEmpty(contact.Email2Address))
            {
                var se = resolveContactEmailAddress(configuration.ExchangeWsPrimaryContactType, exchangeService, contact.Email2Address, userIdKey, 2);
                logger.Debug("Email2 for (" + contact.Email2Address + "):" + se);

                if (StringUtil.IsValidEmail(se))
                {
                    internalContact.AddEmailAddress(string.Format("{0}:{1}", se, primary), primary);
                    primary = false;
                }
            }
            #endregion

            #region extra email address 3
            if (!string.IsNullOrEmpty(contact.Email3Address))
            {
                var te = resolveContactEmailAddress(configuration.ExchangeWsPrimaryContactType, exchangeService, contact.Email3Address, userIdKey, 3);
                logger.Debug("Email3 for (" + contact.Email3Address + "):" + te);

                if (StringUtil.IsValidEmail(te))
                {
                    // Email3 is the last source, so the primary flag is not updated after it.
                    internalContact.AddEmailAddress(string.Format("{0}:{1}", te, primary), primary);
                }
            }
            #endregion

            // if the email adress is in the Group-GAL then automatically set it - as is doesn't resolve correctly
            if (bulk && configuration.ExcludeGroupGALContactAliases && resolvesToContactInGAL(exchangeService, internalContact.EmailAddress))
            {
                // In bulk runs with ExcludeGroupGALContactAliases, a contact whose EmailAddress
                // resolves to a directory entry of type Mailbox keeps only that address, flagged
                // primary, and all other collected addresses are discarded.
                internalContact.EmailAddresses = new List<string>() { string.Format("{0}:{1}", internalContact.EmailAddress, true) };
            }


            //
            // Instance messenger addresses
            //
            if (!string.IsNullOrEmpty(contact.InstantMessengerAddress1))
                internalContact.ImAddresses.Add(string.Format("{0}:{1}", contact.InstantMessengerAddress1, "sip"));
            // Like the first, each IM address is stored with a ':sip' suffix; ToExchangeContact
            // keeps only the text before the first colon.
            if (!string.IsNullOrEmpty(contact.InstantMessengerAddress2))
                internalContact.ImAddresses.Add(string.Format("{0}:{1}", contact.InstantMessengerAddress2, "sip"));
            if (!string.IsNullOrEmpty(contact.InstantMessengerAddress3))
                internalContact.ImAddresses.Add(string.Format("{0}:{1}", contact.InstantMessengerAddress3, "sip"));

            #endregion


            //
            // Display name is required field so do our best here to ensure it has a value
            //
            if (!string.IsNullOrEmpty(contact.DisplayName))
            {
                // A non-empty source DisplayName always wins; the fallback chain runs only when it
                // is blank.
                internalContact.DisplayName = contact.DisplayName;
            }
            else
            {
                logger.Debug("DisplayName is blank..");
                // Fallback order: GAL mailbox name, then 'Surname, Forename' when both are
                // non-blank (Ann and Lee give 'Lee, Ann'), then the contact's email address,
                // company, web page, department, job title, office location, and finally
                // Constants.DefaultContactDisplayName. The name parts used are the values left
                // after the CompleteName overrides.
                if (null != gal && !string.IsNullOrEmpty(gal.Name))
                {
                    internalContact.DisplayName = gal.Name;
                }
                else
                    if (!string.IsNullOrWhiteSpace(internalContact.ForeName)
                    && !string.IsNullOrWhiteSpace(internalContact.SurName))
                    internalContact.DisplayName = internalContact.SurName + ", " + internalContact.ForeName;
                else
                        if (!string.IsNullOrEmpty(internalContact.EmailAddress))
                    internalContact.DisplayName = internalContact.EmailAddress;
                else
                        if (!string.IsNullOrEmpty(contact.CompanyName))
                    internalContact.DisplayName = contact.CompanyName;
                else
                        if (!string.IsNullOrEmpty(contact.BusinessHomePage))
                    internalContact.DisplayName = contact.BusinessHomePage;
                else
                        if (!string.IsNullOrEmpty(contact.Department))
                    internalContact.DisplayName = contact.Department;
                else
                        if (!string.IsNullOrEmpty(contact.JobTitle))
                    internalContact.DisplayName = contact.JobTitle;
                else
                        if (!string.IsNullOrEmpty(contact.OfficeLocation))
                    internalContact.DisplayName = contact.OfficeLocation;
                else
                    internalContact.DisplayName = Constants.DefaultContactDisplayName;
            }

            // FileAs and its mapping travel together; the enum is stored as its integer value and
            // ToExchangeContact casts it back.
            if (!string.IsNullOrEmpty(contact.FileAs))
            {
                internalContact.FileAs = contact.FileAs;
                internalContact.FileAsMapping = Convert.ToInt32(contact.FileAsMapping);
            }

            return internalContact;

        }


        /// <summary>
        /// Returns the Values list of the first extended property whose PropertyId matches the
        /// catalog's set and id, or null when there is no match.
        /// </summary>
        private static IList<string> GetOtherEmailAddresses(Contact contact)
        {
            IList<string> addresses = null;

            // Properties addressed some other way than by PropertyId fail the cast and are
            // skipped.
            foreach (ExtendedProperty ep in contact.ExtendedProperties)
            {
                var pi = ep.PropertyPath as PropertyId;
                if (null != pi && pi.Set == MapiPropertyCatalog.PropertyId32995.Set && pi.Id == MapiPropertyCatalog.PropertyId32995.Id)
                {
                    addresses = ep.Values;
                    break;
                }
            }

            return addresses;
        }

        /// <summary>
        /// Splits 'role:address' at the first colon: the part before it becomes displayName,
        /// mostRecent is set when that part equals MostRecentContactEmailAddressRole, and the rest
        /// becomes address, cleared to null if it does not validate. Input with no colon leaves
        /// null, null and false; 'X:bad' gives displayName 'X' and address null.
        /// </summary>
        private static void ContactEmailAddress(string email, out string displayName, out string address, out bool mostRecent)
        {
            displayName = null;
            address = null;
            mostRecent = false;

            var index = email.IndexOf(':');

            if (-1 != index)
            {
                displayName = email.Substring(0, index);

                if (Constants.MostRecentContactEmailAddressRole.Equals(displayName))
                {
                    mostRecent = true;
                }

                address = email.Substring(index + 1);

                if (!StringUtil.IsValidEmail(address)) address = null;
            }
        }

        /// <summary>
        /// Reports whether the address resolves, among Active Directory contacts, to an entry of
        /// MailboxType.Mailbox. Any failure, including a null email throwing on IndexOf, is logged
        /// and gives false.
        /// </summary>
        private static bool resolvesToContactInGAL(ExchangeService exchange_service, string email)
        {
            try
            {
                // strip off anything preceeding a :, e.g. "SMTP:" as this should not be present when using .ResolveName
                var colon_index = email.IndexOf(':');
                // The prefix is stripped only when the colon sits past position 0, so ':x' is
                // searched unchanged.
                var address = colon_index > 0 ? email.Substring(colon_index + 1) : email;

                logger.Debug("\t\tChecking if ContactEmailAddress exists in GAL (" + email + ")....");
                // Resolutions without a Mailbox are dropped; the first remaining one of type
                // Mailbox ends the search with true.
                var resolutions = from r in exchange_service.ResolveName(address, ResolveNamesSearchScope.ActiveDirectoryContacts, true, 0).Resolutions.Cast<Resolution>()
                                  where (null != r.Mailbox)
                                  select r.Mailbox;

                foreach (var resolution in resolutions)
                {
                    logger.Debug(string.Format("\t\t{0} .ResolvedName .Mailbox.RoutineType=\"{1}\"", email, resolution.Type));

                    if (resolution.Type == MailboxType.Mailbox)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Warn(string.Format("Pre-import resolution check of contact email address:\"{0}\" failed:{1}", email, ex));
            }
            return false;
        }

        /// <summary>
        /// Returns the plain address with no lookup when the text after any prefix already
        /// validates. Otherwise it tries ResolveAddress and then ResolveAddressSecondCase, and
        /// falls back to the stripped address only when the lookup throws. When both strategies
        /// come back empty, the result is null or empty rather than the input.
        /// </summary>
        private static string resolveContactEmailAddress(PrimaryContactType preferedContactType,
            ExchangeService exchangeService, string email, string userIdKey, int index)
        {
            var colon_index = email.IndexOf(':');
            // 'SMTP:' followed by a valid address is reduced to that address and returned at once;
            // a colon at index 0 is not stripped.
            var address = colon_index > 0 ? email.Substring(colon_index + 1) : email;

            if (StringUtil.IsValidEmail(address))
            {
                logger.Debug("Best case(1)=>" + address);
                return address;
            }

            try
            {
                logger.Debug("Resolving:" + email + "....");

                // The lookup uses the stripped address; the strategies below get the original
                // string only for logging.
                var resolveNamesResponse = exchangeService.ResolveName(address, ResolveNamesSearchScope.ActiveDirectoryContacts, true, 0);
                logger.Debug(string.Format("NameResolutionCollection.TotalItemsInView:{0}", resolveNamesResponse.TotalItemsInView));

                // Materialised once so both strategies walk the same resolution list.
                var resolutions = resolveNamesResponse.Resolutions.Cast<Resolution>().ToList();
                logger.Debug(string.Format("List<Resolution>.Count(fallback means use first match):{0}", resolutions.Count));

                // first, best case
                var resloution = ResolveAddress(preferedContactType, exchangeService, email, resolutions);
                // A null or empty result from the contact-based pass falls through to the
                // mailbox-based pass; a non-empty one is returned without it.
                if (string.IsNullOrEmpty(resloution))
                    // second, best case
                    resloution = ResolveAddressSecondCase(preferedContactType, exchangeService, email, resolutions);

                return resloution;
            }
            catch (Exception error)
            {
                // Exceptions caught here include those rethrown by ResolveAddressSecondCase, so a
                // failed contact fetch still yields the stripped address.
                logger.Warn("Error Something.ResolveName()=" + error.Message);
            }
            return address;
        }


        /// <summary>
        /// Only the first resolution carrying a Contact counts: the loop returns on its first pass,
        /// giving that contact's gathered candidates to GeneratePrimaryAddress, and a null from
        /// there sends the caller on to the second case. With no contact resolutions it returns
        /// null.
        /// </summary>
        private static string ResolveAddress(PrimaryContactType preferedContactType, ExchangeService exchangeService, string address,
            List<Resolution> resolutions)
        {
            logger.Debug("ResolveAddress:" + address);
            foreach (var contact in resolutions.Where(r => null != r.Contact))
            {
                logger.Debug(
                    string.Format("\t\t* .ResolvedName=\"{0}\"\r\n\t\t* .ResolvedName.Email1Address=\"{1}\"\r\n\t\t* .ResolvedName.Email2Address=\"{2}\"\r\n\t\t* .ResolvedName.Email3Address=\"{3}\"\r\n\t\t* .ResolvedName.DisplayName=\"{4}\"\r\n\t\t* .ResolvedName.Email1DisplayName=\"{5}\"\r\n\t\t* .ResolvedName.Email2DisplayName=\"{6}\"\r\n\t\t* .ResolvedName.Email3DisplayName=\"{7}\"\r\n\t\t* .ResolvedName.GivenName=\"{8}\"\r\n\t\t* .ResolvedName.Surname=\"{9}\"\r\n\t\t* .ResolvedName.CompleteName=\"{10}\"\r\n\t\t* .ResolvedName.Email1DisplayAs=\"{11}\"\r\n\t\t* .ResolvedName.Email2DisplayAs=\"{12}\"\r\n\t\t* .ResolvedName.Email3DisplayAs=\"{13}\"\r\n\t\t* .ResolvedName.Mailbox.EmailAddress=\"{14}\"",
                        address,
                        contact.Contact.Email1Address,
                        contact.Contact.Email2Address,
                        contact.Contact.Email3Address,
                        contact.Contact.DisplayName,
                        contact.Contact.Email1DisplayName,
                        contact.Contact.Email2DisplayName,
                        contact.Contact.Email3DisplayName,
                        contact.Contact.GivenName,
                        contact.Contact.Surname,
                        contact.Contact.CompleteName,
                        contact.Contact.Email1DisplayAs,
                        contact.Contact.Email2DisplayAs,
                        contact.Contact.Email3DisplayAs,
                        contact.Mailbox?.EmailAddress));

                // The candidate list puts other addresses first, then any matching mailbox entry,
                // then Email1 to Email3.
                var email_addresses = GetAddressesForResolve(exchangeService, address, contact);

                // grab the resolved email address based on the config of the selected user/admin
                return GeneratePrimaryAddress(preferedContactType, email_addresses.ToArray());
            }
            return null;
        }
        /// <summary>
        /// Walks resolutions that carry a Mailbox and, for each with an ItemId, fetches the full
        /// contact and picks from its extended other-address list. The first contact with such a
        /// list decides the result, even when GeneratePrimaryAddress returns null for it. Mailboxes
        /// without an ItemId are skipped, and null is returned when none qualify.
        /// </summary>
        private static string ResolveAddressSecondCase(PrimaryContactType preferedContactType, ExchangeService exchangeService, string address,
            List<Resolution> resolutions)
        {
            logger.Debug("ResolveAddressSecondCase(" + address);
            foreach (var mailbox in resolutions.Where(r => null != r.Mailbox).Select(r => r.Mailbox))
            {
                logger.Debug(
                    string.Format("\t\t* .mailbox.Name=\"{0}\"\r\n\t\t* .mailbox.EmailAddress=\"{1}\"\r\n\t\t* .mailbox.Type=\"{2}\"\r\n\t\t* .mailbox.RoutingType=\"{3}\"\r\n\t\t* .mailbox.ItemId=\"{4}\"\r\n\t\t* .ArgAddress=\"{5}\"",
                        mailbox.Name,
                        mailbox.EmailAddress,
                        mailbox.Type,
                        mailbox.RoutingType,
                        null != mailbox.ItemId ? mailbox.ItemId.Id : string.Empty,
                        address));

                if (null != mailbox.ItemId)
                {
                    logger.Debug(string.Format("\t\tmailbox.ItemId.Id=\"{0}\" for address=\"{1}\"", mailbox.ItemId, address));

                    try
                    {
                        logger.Debug("\t\tGetContact(" + address);
                        // The fetch asks for the contact paths with the other-addresses extended
                        // property, and a null list moves on to the next mailbox.
                        var contact = exchangeService.GetContact(mailbox.ItemId, 0);
                        if (null != contact)
                        {
                            IList<string> emailAddresses = GetOtherEmailAddresses(contact);
                            if (null != emailAddresses)
                            {
                                logger.Debug(string.Format("\t\tUsing other email addresses to ensure correct email is set for (\"{0}\")", address));

                                return GeneratePrimaryAddress(preferedContactType, emailAddresses.ToArray());
                            }
                        }
                    }
                    catch (Exception)
                    {
                        logger.Warn(string.Format("SecondCase: Error Something.ResolveName(\"{0}\")={1}", address, mailbox.ItemId));
                        // The failure is logged with the item id and rethrown, so one failed fetch
                        // ends the walk and resolveContactEmailAddress falls back to the stripped
                        // address.
                        throw;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Builds GeneratePrimaryAddress candidates. Email1 to Email3 go in as they are, nulls
        /// included. A mailbox whose RoutingType equals MostRecentContactEmailAddressRole adds
        /// 'role:address' at the front, and the extended other-address list, if any, is then
        /// inserted ahead of everything. Other addresses [o1, o2] plus a matching mailbox give [o1,
        /// o2, role:mbx, e1, e2, e3].
        /// </summary>
        private static List<string> GetAddressesForResolve(ExchangeService exchange_service, string email, Resolution contact)
        {
            var email_addresses = new List<string>
            {
                // add the email address to the list of address to be processed
                contact.Contact.Email1Address, contact.Contact.Email2Address, contact.Contact.Email3Address
            };

            if (null != contact.Mailbox
                && null != contact.Mailbox.EmailAddress
                && Constants.MostRecentContactEmailAddressRole.Equals(contact.Mailbox.RoutingType))
            {
                email_addresses.Insert(0, string.Concat(Constants.MostRecentContactEmailAddressRole, ":", contact.Mailbox.EmailAddress));
            }

            // if we have another email address within the contacts collection then assume that 
            // this is the prefered email and use that  ...so check first
            IList<string> other_email_addresses = GetOtherEmailAddresses(contact.Contact);
            if (null != other_email_addresses)
            {
                logger.Debug(string.Concat("\t\tUsing other email addresses to ensure correct email is set for (\"", email, "\")"));
                email_addresses.InsertRange(0, other_email_addresses);
            }

            return email_addresses;
        }



        /// <summary>
        /// Returns the text after the first skipLength characters of the first candidate starting
        /// with the preferred role: MostRecentContactEmailAddressRole with 5 characters skipped
        /// when SMTP is preferred, ALTContactEmailAddressRole with 4 otherwise. It returns null for
        /// an empty array or when no candidate matches.
        /// </summary>
        private static string GeneratePrimaryAddress(PrimaryContactType preferedContactType, string[] addresses)
        {
            var role = preferedContactType == PrimaryContactType.SMTP
                ? Constants.MostRecentContactEmailAddressRole
                : Constants.ALTContactEmailAddressRole;

            var skipLength = preferedContactType == PrimaryContactType.SMTP ? 5 : 4;

            // Candidates are ordered by their first skipLength characters under ordinal
            // comparison: null sorts first, shorter strings use their full text, and uppercase
            // sorts before lowercase ('ABCDE' before 'abcde'). Ties keep list order because
            // OrderBy is stable, so earlier other-addresses win among equal prefixes.
            foreach (var address1 in addresses.OrderBy(f => null == f || f.Length < skipLength ? f : f.Substring(0, skipLength), StringComparer.Ordinal))
            {
                // The case-sensitive StartsWith is tried first and the case-insensitive test
                // follows on the same candidate, so the first candidate in sorted order that
                // matches in any case wins, not the first exact-case match overall.
                var email = !string.IsNullOrEmpty(address1) && address1.StartsWith(role)
                    ? address1.Substring(skipLength)
                    : null;

                if (null == email)
                {
                    email = !string.IsNullOrEmpty(address1) && address1.StartsWith(role, StringComparison.OrdinalIgnoreCase)
                            ? address1.Substring(skipLength)
                            : null;
                }

                if (null != email)
                {
                    logger.Debug("\t=>" + email);
                    return email;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds an import message whose new Exchange contact is filled from the internal contact,
        /// mirroring MapContactFields. When ForeName and SurName are both empty and DisplayName
        /// splits into parts, both are written back onto the passed InternalContact, so the
        /// caller's object changes.
        /// </summary>
        public static ContactImportMessage ToExchangeContact(Configuration configuration,
                InternalContact exchangeContact, string exportUserEmailAddress)
        {
            logger.Debug("CreateApiContact()");

            // The message id is the internal contact's Id and the try count starts at 0.
            var message = new ContactImportMessage(exchangeContact.Id, 0);
            message.SetExchangeContact(new Independentsoft.Exchange.Contact());


            // Name parts go both to the flat fields and to this CompleteName, which is attached
            // once every part is in.
            var completeName = new CompleteName();

            if (string.IsNullOrEmpty(exchangeContact.ForeName) &&
                string.IsNullOrEmpty(exchangeContact.SurName) && !string.IsNullOrEmpty(exchangeContact.DisplayName))
            {
                // Only a non-empty split is used; otherwise both names stay empty.
                var parts = NameHelper.GetNameParts(exchangeContact.DisplayName);
                if (!parts.IsEmpty)
                {
                    exchangeContact.ForeName = parts.Forename;
                    exchangeContact.SurName = parts.Surname;
                }
            }

            if (!string.IsNullOrEmpty(exchangeContact.ForeName))
            {
                message.GetExchangeContact().GivenName = exchangeContact.ForeName;
                completeName.FirstName = exchangeContact.ForeName;
            }
            if (!string.IsNullOrEmpty(exchangeContact.SurName))
            {
                message.GetExchangeContact().Surname = exchangeContact.SurName;
                completeName.LastName = exchangeContact.SurName;
            }
            if (!string.IsNullOrEmpty(exchangeContact.MiddleName))
            {
                message.GetExchangeContact().MiddleName = exchangeContact.MiddleName;
                completeName.MiddleName = exchangeContact.MiddleName;
            }
            if (!string.IsNullOrEmpty(exchangeContact.Postfix))
            {
                message.GetExchangeContact().Generation = exchangeContact.Postfix;
                completeName.Suffix = exchangeContact.Postfix;
            }
            if (!string.IsNullOrEmpty(exchangeContact.Nickname))
            {
                message.GetExchangeContact().Nickname = exchangeContact.Nickname;
                completeName.Nickname = exchangeContact.Nickname;
            }
            // Prefix has no flat field, so it lives only in CompleteName.Title.
            if (!string.IsNullOrEmpty(exchangeContact.Prefix))
                completeName.Title = exchangeContact.Prefix;

            // A display name also sets FileAs to the same text with FirstSpaceLast as the default
            // mapping; an explicit FileAs below overrides both.
            if (!string.IsNullOrEmpty(exchangeContact.DisplayName))
            {
                message.GetExchangeContact().DisplayName = exchangeContact.DisplayName;
                message.GetExchangeContact().FileAs = exchangeContact.DisplayName;

                completeName.FullName = exchangeContact.DisplayName;

                message.GetExchangeContact().FileAsMapping = FileAsMapping.FirstSpaceLast;
            }
            if (!string.IsNullOrEmpty(exchangeContact.FileAs))
            {
                message.GetExchangeContact().FileAs = exchangeContact.FileAs;
                // The stored integer is cast back to the library enum, matching the
                // Convert.ToInt32 in MapContactFields.
                message.GetExchangeContact().FileAsMapping = (FileAsMapping)exchangeContact.FileAsMapping;
            }


            // Assigned even when no part was set, so the contact always carries a CompleteName
            // object.
            message.GetExchangeContact().CompleteName = completeName;

            // HTML comments win over plain text, so a contact read with an HTML body is written
            // back as HTML.
            if (!string.IsNullOrEmpty(exchangeContact.HtmlComments))
                message.GetExchangeContact().Body = new Body(exchangeContact.HtmlComments, BodyType.Html);
            else
            if (!string.IsNullOrEmpty(exchangeContact.Comments))
                message.GetExchangeContact().Body = new Body(exchangeContact.Comments, BodyType.Text);

            if (!string.IsNullOrEmpty(exchangeContact.Profession)) message.GetExchangeContact().Profession = exchangeContact.Profession;

            // Dates equal to DateTimeUtility.EpochTime count as unset here and are not written.
            if (exchangeContact.RawBirthday != DateTimeUtility.EpochTime)
                message.GetExchangeContact().Birthday = exchangeContact.RawBirthday;

            // When all five work-address parts are empty, the street is set to 'N/A' so the
            // contact still has a business address; otherwise all five are copied, empty ones
            // included.
            if (string.IsNullOrEmpty(exchangeContact.WorkAddressStreet) &&
                string.IsNullOrEmpty(exchangeContact.WorkAddressCity) &&
                string.IsNullOrEmpty(exchangeContact.WorkAddressState) &&
                string.IsNullOrEmpty(exchangeContact.WorkAddressCountry) &&
                string.IsNullOrEmpty(exchangeContact.WorkAddressPostCode))
            {
                message.GetExchangeContact().BusinessAddressStreet = "N/A";
            }
            else
            {
                message.GetExchangeContact().BusinessAddressStreet = exchangeContact.WorkAddressStreet;
                message.GetExchangeContact().BusinessAddressCity = exchangeContact.WorkAddressCity;
                message.GetExchangeContact().BusinessAddressState = exchangeContact.WorkAddressState;
                message.GetExchangeContact().BusinessAddressCountry = exchangeContact.WorkAddressCountry;
                message.GetExchangeContact().BusinessAddressPostalCode = exchangeContact.WorkAddressPostCode;
            }

            if (!string.IsNullOrEmpty(exchangeContact.OtherAddress))
                message.GetExchangeContact().OtherAddress = exchangeContact.OtherAddress;
            if (!string.IsNullOrEmpty(exchangeContact.OtherAddressStreet))
                message.GetExchangeContact().OtherAddressStreet = exchangeContact.OtherAddressStreet;
            if (!string.IsNullOrEmpty(exchangeContact.OtherAddressCity))
                message.GetExchangeContact().OtherAddressCity = exchangeContact.OtherAddressCity;
            if (!string.IsNullOrEmpty(exchangeContact.OtherAddressState))
                message.GetExchangeContact().OtherAddressState = exchangeContact.OtherAddressState;
            if (!string.IsNullOrEmpty(exchangeContact.OtherAddressCountry))
                message.GetExchangeContact().OtherAddressCountry = exchangeContact.OtherAddressCountry;
            if (!string.IsNullOrEmpty(exchangeContact.OtherAddressPostCode))
                message.GetExchangeContact().OtherAddressPostalCode = exchangeContact.OtherAddressPostCode;

            if (!string.IsNullOrEmpty(exchangeContact.HomeAddress))
                message.GetExchangeContact().HomeAddress = exchangeContact.HomeAddress;
            if (!string.IsNullOrEmpty(exchangeContact.HomeAddressStreet))
                message.GetExchangeContact().HomeAddressStreet = exchangeContact.HomeAddressStreet;
            if (!string.IsNullOrEmpty(exchangeContact.HomeAddressCity))
                message.GetExchangeContact().HomeAddressCity = exchangeContact.HomeAddressCity;
            if (!string.IsNullOrEmpty(exchangeContact.HomeAddressState))
                message.GetExchangeContact().HomeAddressState = exchangeContact.HomeAddressState;
            if (!string.IsNullOrEmpty(exchangeContact.HomeAddressCountry))
                message.GetExchangeContact().HomeAddressCountry = exchangeContact.HomeAddressCountry;
            if (!string.IsNullOrEmpty(exchangeContact.HomeAddressPostCode))
                message.GetExchangeContact().HomeAddressPostalCode = exchangeContact.HomeAddressPostCode;


            if (exchangeContact.Anniversary != DateTimeUtility.EpochTime)
                message.GetExchangeContact().WeddingAnniversary = exchangeContact.Anniversary;

            if (!string.IsNullOrEmpty(exchangeContact.Spouse))
                message.GetExchangeContact().SpouseName = exchangeContact.Spouse;
            if (!string.IsNullOrEmpty(exchangeContact.Assistant))
                message.GetExchangeContact().AssistantName = exchangeContact.Assistant;
            if (!string.IsNullOrEmpty(exchangeContact.Title)) message.GetExchangeContact().JobTitle = exchangeContact.Title;
            if (!string.IsNullOrEmpty(exchangeContact.Department)) message.GetExchangeContact().Department = exchangeContact.Department;
            if (!string.IsNullOrEmpty(exchangeContact.Manager)) message.GetExchangeContact().Manager = exchangeContact.Manager;
            if (!string.IsNullOrEmpty(exchangeContact.Location))
                message.GetExchangeContact().OfficeLocation = exchangeContact.Location;
            if (!string.IsNullOrEmpty(exchangeContact.Organisation))
                message.GetExchangeContact().CompanyName = exchangeContact.Organisation;

            // Phone numbers map back one to one, each only when non-empty.
            if (!string.IsNullOrEmpty(exchangeContact.OfficePhoneNumber))
                message.GetExchangeContact().BusinessPhone = exchangeContact.OfficePhoneNumber;
            if (!string.IsNullOrEmpty(exchangeContact.OfficePhoneNumber2))
                message.GetExchangeContact().BusinessPhone2 = exchangeContact.OfficePhoneNumber2;
            if (!string.IsNullOrEmpty(exchangeContact.FaxNumber))
                message.GetExchangeContact().BusinessFax = exchangeContact.FaxNumber;
            if (!string.IsNullOrEmpty(exchangeContact.HomePhoneNumber))
                message.GetExchangeContact().HomePhone = exchangeContact.HomePhoneNumber;
            if (!string.IsNullOrEmpty(exchangeContact.HomePhoneNumber2))
                message.GetExchangeContact().HomePhone2 = exchangeContact.HomePhoneNumber2;
            if (!string.IsNullOrEmpty(exchangeContact.HomeFaxNumber)) message.GetExchangeContact().HomeFax = exchangeContact.HomeFaxNumber;
            if (!string.IsNullOrEmpty(exchangeContact.MobilePhoneNumber))
                message.GetExchangeContact().MobilePhone = exchangeContact.MobilePhoneNumber;
            if (!string.IsNullOrEmpty(exchangeContact.PagerNumber)) message.GetExchangeContact().Pager = exchangeContact.PagerNumber;
            if (!string.IsNullOrEmpty(exchangeContact.OtherPhoneNumber))
                message.GetExchangeContact().OtherPhone = exchangeContact.OtherPhoneNumber;
            if (!string.IsNullOrEmpty(exchangeContact.AssistantPhoneNumber))
                message.GetExchangeContact().AssistantPhone = exchangeContact.AssistantPhoneNumber;
            if (!string.IsNullOrEmpty(exchangeContact.CarPhoneNumber))
                message.GetExchangeContact().CarPhone = exchangeContact.CarPhoneNumber;
            if (!string.IsNullOrEmpty(exchangeContact.CallbackPhoneNumber))
                message.GetExchangeContact().CallbackPhone = exchangeContact.CallbackPhoneNumber;
            if (!string.IsNullOrEmpty(exchangeContact.CompanyPhoneNumber))
                message.GetExchangeContact().CompanyPhone = exchangeContact.CompanyPhoneNumber;

            if (!string.IsNullOrEmpty(exchangeContact.WorkWebSite))
                message.GetExchangeContact().BusinessHomePage = exchangeContact.WorkWebSite;


            // IM addresses are taken by list position, so only the first three are used; a blank
            // or colon-leading entry leaves its slot empty without shifting later ones. The text
            // before the first colon is lower-cased and passed through the configured contact
            // domain replacement.
            for (int i = 0; i < exchangeContact.ImAddresses.Count; i++)
            {
                var imAddress = exchangeContact.ImAddresses[i];

                if (!string.IsNullOrEmpty(imAddress))
                {
                    var parts = imAddress.Split(':');

                    if (parts.Length > 0 && !string.IsNullOrEmpty(parts[0]))
                    {
                        var email = parts[0].ToLowerInvariant();

                        DomainReplacer.ReplaceDomainAddreses(
                            ref email,
                            DomainReplacementType.ContactEmailAddresses,
                            configuration,
                            null
                        );

                        if (0 == i)
                        {
                            message.GetExchangeContact().InstantMessengerAddress1 = email;
                        }
                        else if (1 == i)
                        {
                            message.GetExchangeContact().InstantMessengerAddress2 = email;
                        }
                        else if (2 == i)
                        {
                            message.GetExchangeContact().InstantMessengerAddress3 = email;
                        }


                    }
                }
            }

            // Entries must be exactly 'address:flag'. One with extra colons or a blank address is
            // skipped but still uses up its position, so list index i always maps to Email slot
            // i+1. The address is lower-cased and domain-replaced in the same way as the IM
            // addresses.
            for (int i = 0; i < exchangeContact.EmailAddresses.Count; i++)
            {
                var addr = exchangeContact.EmailAddresses[i];

                if (!string.IsNullOrEmpty(addr))
                {
                    var arr = addr.Split(':');

                    if (arr.Length == 2 && !string.IsNullOrEmpty(arr[0]))
                    {
                        var email = arr[0].ToLowerInvariant();

                        DomainReplacer.ReplaceDomainAddreses(
                            ref email,
                            DomainReplacementType.ContactEmailAddresses,
                            configuration,
                            null
                        );

                        bool bestQual;
                        // TryParse ignores case, so the 'True' or 'False' written by
                        // MapContactFields is accepted; an unparsable flag leaves false.
                        bool.TryParse(arr[1], out bestQual);

                        if (0 == i)
                        {
                            // Only slot 0 gets a display name and the Email1Type role; every
                            // slot's DisplayAs reads 'DisplayName (address)', e.g. 'Lee, Ann
                            // (addr)'.
                            message.GetExchangeContact().Email1Address = email;
                            message.GetExchangeContact().Email1DisplayName = email;
                            message.GetExchangeContact().Email1Type = Constants.MostRecentContactEmailAddressRole;
                            message.GetExchangeContact().Email1DisplayAs = string.Format("{0} ({1})", message.GetExchangeContact().DisplayName, email);
                        }
                        else if (1 == i)
                        {
                            message.GetExchangeContact().Email2Address = email;
                            message.GetExchangeContact().Email2DisplayAs = string.Format("{0} ({1})", message.GetExchangeContact().DisplayName, email);
                        }

                        else if (2 == i)
                        {
                            message.GetExchangeContact().Email3Address = email;
                            message.GetExchangeContact().Email3DisplayAs = string.Format("{0} ({1})", message.GetExchangeContact().DisplayName, email);
                        }
                    }
                }
            }


            // There is currently no equivalent in EWS so stamping ID to the extended properties which allows use to use it on the import
            message.GetExchangeContact().ExtendedProperties.Add(new ExtendedProperty(new PropertyName("TopId"), StringUtil.GetTagOrMd5(exchangeContact.Id)));

            return message;
        }

    }
}
