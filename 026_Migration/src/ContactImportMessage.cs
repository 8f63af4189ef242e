/*
 * Converts contact records between the Independentsoft.Exchange Contact model and the migration's
 * InternalContact, and carries a native Contact as an import message. Going out of Exchange,
 * CreateInternalFromContact and the smaller CreateInternalFromMailbox copy fields across. They
 * pass each email address through ResolveEmailAddress, which keeps an address that is already
 * valid or else asks the server's ResolveName and lets pickPrimaryContactView choose an SMTP- or
 * X500-prefixed candidate, following the configured primary contact type. Going into Exchange,
 * ConvertFromInternal builds a fresh Contact from an InternalContact and tags it with a
 * MigrationSourceId extended property. Email and instant-messenger entries travel as
 * "value:suffix" strings, and only the part before the first colon is written back. Apart from the
 * static logger, the only state is the per-message Contact reached through GetContact and
 * SetContact.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

/// <summary>
/// An import message whose payload is one Exchange Contact; the static helpers do all conversion
/// work and need no instance.
/// </summary>
sealed class ContactImportMessage : ImportMessageBase
{
    /// <summary>Address types: an SMTP address, and an X.500 (Exchange legacy DN) address.</summary>
    private const string cSmtp = "SMTP";
    /// <summary>
    /// Compared case-sensitively in GetEmailParts, but used with a trailing colon as a prefix that
    /// pickPrimaryContactView also matches case-insensitively.
    /// </summary>
    private const string cX500 = "X500";

    /// <summary>
    /// The native item instance.
    /// </summary>
    private Contact nativeContact;

    /// <summary>
    /// Passes the id and status straight to the base; ConvertFromInternal calls this with the
    /// internal contact id and a status of 0.
    /// </summary>
    public ContactImportMessage(string id, int status) : base(id, status)
    {
    }

    /// <summary>
    /// Class logger.
    /// </summary>
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Returns null until SetContact has been called; ConvertFromInternal sets a new Contact first
    /// and then fills it through this getter.
    /// </summary>
    public Contact GetContact()
    {
        return nativeContact;
    }

    public void SetContact(Contact contact)
    {
        nativeContact = contact;
    }

    /// <summary>
    /// Joins an Exchange item id and a mailbox address with a colon, so id "A1" and address "user"
    /// give "A1:user"; ConvertToInternal uses the result as the InternalContact Id.
    /// </summary>
    public static string FormatContactKey(string contactId, string emailAddress)
    {
        return $"{contactId}:{emailAddress}";
    }

    /// <summary>
    /// Entry point for a full Contact with no Mailbox. The key is built from the item id and the
    /// mailbox address, and CreateInternalFromContact does the rest.
    /// </summary>
    public static InternalContact ConvertToInternal(Configuration cfg, ExchangeService service, Contact contact, string emailAddress, bool addExcludeEmail)
    {
        // A contact with no ItemId gets an empty Id rather than a key.
        string internalContactId = null == contact.ItemId ? string.Empty : FormatContactKey(contact.ItemId.Id, emailAddress);
        return CreateInternalFromContact(cfg, service, contact, null, emailAddress, internalContactId, addExcludeEmail);
    }

    /// <summary>
    /// Builds a minimal InternalContact from a directory Mailbox. Only the name and at most one
    /// address are set, and that address is marked primary.
    /// </summary>
    public static InternalContact CreateInternalFromMailbox(Configuration cfg, ExchangeService service, Mailbox contact, string emailAddress, string internalContactId)
    {
        Logger.Debug("internalContactId {0} for {1}", internalContactId, contact.EmailAddress);

        // only map the most basic contact data
        InternalContact converted = new InternalContact(cfg, emailAddress)
        {
            Id = internalContactId,
            DisplayName = contact.Name,
        };

       // Prefixed or non-SMTP forms are turned into a plain address here; ResolveEmailAddress
       // describes the fallbacks.
       string emailAddressTrim = ResolveEmailAddress(cfg.ExchangeWsPrimaryContactType, service, contact.EmailAddress);

        Logger.Debug("{0} {1}", contact.EmailAddress, emailAddressTrim);

        // If resolution gives no valid address, the contact is returned with no email address at
        // all.
        if (emailAddressTrim.IsValidEmail())
        {
            // most have resolved to a valid email address
            converted.AddEmailAddress($"{emailAddressTrim}:{true}", true);
        }

        return converted;
    }

    /// <summary>
    /// Copies a Contact field by field into a new InternalContact. Each simple field is copied only
    /// when non-empty, so a blank source leaves the InternalContact's own default in place. When a
    /// Mailbox is given, its resolved address is added first and becomes primary, and the contact's
    /// Email1-3 follow. The display name falls back through a fixed chain when the contact has
    /// none.
    /// </summary>
    public static InternalContact CreateInternalFromContact(Configuration cfg, ExchangeService service, Contact contact, Mailbox mailbox, string emailAddress, string internalContactId, bool addExcludeEmail)
    {
        Logger.Debug("internalContactId {0}", internalContactId);
        InternalContact internalContact = new InternalContact(cfg, emailAddress)
        {
            Id = internalContactId
        };

        if (!string.IsNullOrEmpty(contact.GivenName))
        {
            internalContact.ForeName = contact.GivenName;
        }

        if (!string.IsNullOrEmpty(contact.Surname))
        {
            internalContact.SurName = contact.Surname;
        }

        if (!string.IsNullOrEmpty(contact.MiddleName))
        {
            internalContact.MiddleName = contact.MiddleName;
        }

        if (!string.IsNullOrEmpty(contact.Generation))
        {
            internalContact.Postfix = contact.Generation;
        }

        if (!string.IsNullOrEmpty(contact.Nickname))
        {
            internalContact.Nickname = contact.Nickname;
        }

        // CompleteName values are applied after the flat name fields, so any non-empty
        // CompleteName part overrides GivenName, Surname, MiddleName, Generation or Nickname.
        // Prefix is set only from here.
        if (contact.CompleteName != null)
        {
            if (!string.IsNullOrEmpty(contact.CompleteName.FirstName))
            {
                internalContact.ForeName = contact.CompleteName.FirstName;
            }

            if (!string.IsNullOrEmpty(contact.CompleteName.LastName))
            {
                internalContact.SurName = contact.CompleteName.LastName;
            }

            if (!string.IsNullOrEmpty(contact.CompleteName.MiddleName))
            {
                internalContact.MiddleName = contact.CompleteName.MiddleName;
            }

            if (!string.IsNullOrEmpty(contact.CompleteName.Suffix))
            {
                internalContact.Postfix = contact.CompleteName.Suffix;
            }

            if (!string.IsNullOrEmpty(contact.CompleteName.Title))
            {
                internalContact.Prefix = contact.CompleteName.Title;
            }

            if (!string.IsNullOrEmpty(contact.CompleteName.Nickname))
            {
                internalContact.Nickname = contact.CompleteName.Nickname;
            }
        }

        // Prefer PlainText, then HtmlText, then parse from Body by type
        if (!string.IsNullOrEmpty(contact.BodyPlainText))
        {
            // Comments are chosen in this order: the plain-text body, then the HTML body stripped
            // to text, then Body.Text according to its type. A Body of any other type leaves
            // Comments unset.
            internalContact.Comments = contact.BodyPlainText;
        }
        else if (!string.IsNullOrEmpty(contact.BodyHtmlText))
        {
            internalContact.Comments = contact.BodyHtmlText.StripHtmlAgility();
        }
        else if (contact.Body != null && !string.IsNullOrEmpty(contact.Body.Text))
        {
            if (contact.Body.Type == BodyType.Text)
            {
                internalContact.Comments = contact.Body.Text;
            }
            else if (contact.Body.Type == BodyType.Html)
            {
                internalContact.Comments = contact.Body.Text.StripHtmlAgility();
            }
        }

        // HtmlComments: always from HTML sources
        if (!string.IsNullOrEmpty(contact.BodyHtmlText))
        {
            // HtmlComments comes only from HTML sources, so a contact with a plain-text body alone
            // carries Comments but no HtmlComments; ConvertFromInternal prefers HtmlComments when
            // it writes the body.
            internalContact.HtmlComments = contact.BodyHtmlText;
        }
        else if (contact.Body != null && !string.IsNullOrEmpty(contact.Body.Text) && contact.Body.Type == BodyType.Html)
        {
            internalContact.HtmlComments = contact.Body.Text;
        }

        if (!string.IsNullOrEmpty(contact.Profession))
        {
            internalContact.Profession = contact.Profession;
        }

        // DateTime.MinValue marks an unset birthday. The text form uses a fixed yyyy-MM-dd
        // pattern, so 7 March 1980 becomes "1980-03-07".
        if (contact.Birthday != DateTime.MinValue)
        {
            internalContact.RawBirthday = contact.Birthday;
            internalContact.TextBirthDay = contact.Birthday.ToString("yyyy-MM-dd", new CultureInfo("en-AU"));
        }

        if (!string.IsNullOrEmpty(contact.BusinessAddress))
        {
            internalContact.WorkAddress = contact.BusinessAddress;
        }

        if (!string.IsNullOrEmpty(contact.BusinessAddressStreet))
        {
            internalContact.WorkAddressStreet = contact.BusinessAddressStreet;
        }

        if (!string.IsNullOrEmpty(contact.BusinessAddressCity))
        {
            internalContact.WorkAddressCity = contact.BusinessAddressCity;
        }

        if (!string.IsNullOrEmpty(contact.BusinessAddressState))
        {
            internalContact.WorkAddressState = contact.BusinessAddressState;
        }

        if (!string.IsNullOrEmpty(contact.BusinessAddressCountry))
        {
            internalContact.WorkAddressCountry = contact.BusinessAddressCountry;
        }

        if (!string.IsNullOrEmpty(contact.BusinessAddressPostalCode))
        {
            internalContact.WorkAddressPostCode = contact.BusinessAddressPostalCode;
        }

        if (!string.IsNullOrEmpty(contact.OtherAddress))
        {
            internalContact.OtherAddress = contact.OtherAddress;
        }

        if (!string.IsNullOrEmpty(contact.OtherAddressStreet))
        {
            internalContact.OtherAddressStreet = contact.OtherAddressStreet;
        }

        if (!string.IsNullOrEmpty(contact.OtherAddressCity))
        {
            internalContact.OtherAddressCity = contact.OtherAddressCity;
        }

        if (!string.IsNullOrEmpty(contact.OtherAddressState))
        {
            internalContact.OtherAddressState = contact.OtherAddressState;
        }

        if (!string.IsNullOrEmpty(contact.OtherAddressCountry))
        {
            internalContact.OtherAddressCountry = contact.OtherAddressCountry;
        }

        if (!string.IsNullOrEmpty(contact.OtherAddressPostalCode))
        {
            internalContact.OtherAddressPostCode = contact.OtherAddressPostalCode;
        }

        if (!string.IsNullOrEmpty(contact.HomeAddress))
        {
            internalContact.HomeAddress = contact.HomeAddress;
        }

        if (!string.IsNullOrEmpty(contact.HomeAddressStreet))
        {
            internalContact.HomeAddressStreet = contact.HomeAddressStreet;
        }

        if (!string.IsNullOrEmpty(contact.HomeAddressCity))
        {
            internalContact.HomeAddressCity = contact.HomeAddressCity;
        }

        if (!string.IsNullOrEmpty(contact.HomeAddressState))
        {
            internalContact.HomeAddressState = contact.HomeAddressState;
        }

        if (!string.IsNullOrEmpty(contact.HomeAddressCountry))
        {
            internalContact.HomeAddressCountry = contact.HomeAddressCountry;
        }

        if (!string.IsNullOrEmpty(contact.HomeAddressPostalCode))
        {
            internalContact.HomeAddressPostCode = contact.HomeAddressPostalCode;
        }

        // The same MinValue check as the birthday; the anniversary gets no text form.
        if (contact.WeddingAnniversary != DateTime.MinValue)
        {
            internalContact.Anniversary = contact.WeddingAnniversary;
        }

        if (!string.IsNullOrEmpty(contact.SpouseName))
        {
            internalContact.Spouse = contact.SpouseName;
        }

        if (!string.IsNullOrEmpty(contact.AssistantName))
        {
            internalContact.Assistant = contact.AssistantName;
        }

        if (!string.IsNullOrEmpty(contact.JobTitle))
        {
            internalContact.Title = contact.JobTitle;
        }

        if (!string.IsNullOrEmpty(contact.Department))
        {
            internalContact.Department = contact.Department;
        }

        if (!string.IsNullOrEmpty(contact.Manager))
        {
            internalContact.Manager = contact.Manager;
        }

        if (!string.IsNullOrEmpty(contact.OfficeLocation))
        {
            internalContact.Location = contact.OfficeLocation;
        }

        if (!string.IsNullOrEmpty(contact.CompanyName))
        {
            internalContact.Organisation = contact.CompanyName;
        }

        if (!string.IsNullOrEmpty(contact.BusinessPhone))
        {
            internalContact.OfficePhoneNumber = contact.BusinessPhone;
        }

        if (!string.IsNullOrEmpty(contact.BusinessPhone2))
        {
            internalContact.OfficePhoneNumber2 = contact.BusinessPhone2;
        }

        if (!string.IsNullOrEmpty(contact.BusinessFax))
        {
            internalContact.FaxNumber = contact.BusinessFax;
        }

        if (!string.IsNullOrEmpty(contact.HomePhone))
        {
            internalContact.HomePhoneNumber = contact.HomePhone;
        }

        if (!string.IsNullOrEmpty(contact.HomePhone2))
        {
            internalContact.HomePhoneNumber2 = contact.HomePhone2;
        }

        if (!string.IsNullOrEmpty(contact.HomeFax))
        {
            internalContact.HomeFaxNumber = contact.HomeFax;
        }

        if (!string.IsNullOrEmpty(contact.MobilePhone))
        {
            internalContact.MobilePhoneNumber = contact.MobilePhone;
        }

        if (!string.IsNullOrEmpty(contact.Pager))
        {
            internalContact.PagerNumber = contact.Pager;
        }

        if (!string.IsNullOrEmpty(contact.OtherPhone))
        {
            internalContact.OtherPhoneNumber = contact.OtherPhone;
        }

        if (!string.IsNullOrEmpty(contact.CallbackPhone))
        {
            internalContact.CallbackPhoneNumber = contact.CallbackPhone;
        }

        if (!string.IsNullOrEmpty(contact.AssistantPhone))
        {
            internalContact.AssistantPhoneNumber = contact.AssistantPhone;
        }

        if (!string.IsNullOrEmpty(contact.CarPhone))
        {
            internalContact.CarPhoneNumber = contact.CarPhone;
        }

        if (!string.IsNullOrEmpty(contact.CompanyPhone))
        {
            internalContact.CompanyPhoneNumber = contact.CompanyPhone;
        }

        if (!string.IsNullOrEmpty(contact.BusinessHomePage))
        {
            internalContact.WorkWebSite = contact.BusinessHomePage;
        }

        // Stays true until one address has been added as primary. The first valid address among
        // Mailbox, Email1, Email2 and Email3 is flagged ":True", and each later one ":False". For
        // example, with no mailbox, an Email1 that fails to resolve and a valid Email2, Email2
        // becomes the primary.
        bool isEmail1Address = true;

        // now some extended properties
        IList<string> emailAddresses = ExtractEmailAddreses(contact);
        // The extended-property address list is only logged here; SmtpEmails and
        // ResolveAddressUsingDirectory use it as a candidate source.
        if (null != emailAddresses && emailAddresses.Count > 0)
        {
            Logger.Trace("PlusEmailAddresses {0}", emailAddresses.Count);
            foreach (string plusEmailAddress in emailAddresses)
            {
                Logger.Trace("{0}", plusEmailAddress);
            }
        }

        // A mailbox address, when it resolves, always takes the primary place, so every contact
        // address after it is added as non-primary.
        if (null != mailbox && !string.IsNullOrEmpty(mailbox.EmailAddress))
        {
            string emailAddressTrim = ResolveEmailAddress(cfg.ExchangeWsPrimaryContactType, service, mailbox.EmailAddress);

            Logger.Debug("{0} {1}", mailbox.EmailAddress, emailAddressTrim);

            if (emailAddressTrim.IsValidEmail())
            {
                // most have resolved to a valid email address
                internalContact.AddEmailAddress($"{emailAddressTrim}:{true}", true);
                isEmail1Address = false;
            }
        }

        if (!string.IsNullOrEmpty(contact.Email1Address))
        {
            string email1Trim = ResolveEmailAddress(cfg.ExchangeWsPrimaryContactType, service, contact.Email1Address);

            Logger.Debug("{0} {1}", contact.Email1Address, email1Trim);

            if (email1Trim.IsValidEmail())
            {
                // most have resolved to a valid email address
                internalContact.AddEmailAddress($"{email1Trim}:{isEmail1Address}", isEmail1Address);
                // Cleared only when the address was valid, so an unresolvable Email1 lets Email2
                // become the primary.
                isEmail1Address = false;
            }
        }

        if (!string.IsNullOrEmpty(contact.Email2Address))
        {
            string email2Trim = ResolveEmailAddress(cfg.ExchangeWsPrimaryContactType, service, contact.Email2Address);

            Logger.Debug("{0} {1}", contact.Email2Address, email2Trim);

            if (email2Trim.IsValidEmail())
            {
                // most have resolved to a valid email address
                internalContact.AddEmailAddress($"{email2Trim}:{isEmail1Address}", isEmail1Address);
                isEmail1Address = false;
            }
        }

        // The flag is not cleared after Email3 because no later address follows.
        if (!string.IsNullOrEmpty(contact.Email3Address))
        {
            string email3Trim = ResolveEmailAddress(cfg.ExchangeWsPrimaryContactType, service, contact.Email3Address);

            Logger.Debug("{0} {1}", contact.Email3Address, email3Trim);

            if (email3Trim.IsValidEmail())
            {
                // we have resolved to a valid email address
                internalContact.AddEmailAddress($"{email3Trim}:{isEmail1Address}", isEmail1Address);
            }
        }

        // When both the caller and the configuration ask for it, a contact whose EmailAddress
        // resolves to a public distribution list keeps that one address as its single primary
        // entry. The other aliases collected above are dropped.
        if (addExcludeEmail && cfg.ExcludeGroupGALContactAliases)
        {
            if (IsGroup(service, internalContact.EmailAddress))
            {
                List<string> emailParts = new List<string> { $"{internalContact.EmailAddress}:{true}" };
                internalContact.EmailAddresses = emailParts;
            }
        }

        // make sure we have the right number of instant messages
        if (!string.IsNullOrEmpty(contact.InstantMessengerAddress1))
        {
            // Each IM entry is stored as "address:ImType"; ConvertFromInternal keeps only the text
            // before the first colon.
            internalContact.ImAddresses.Add($"{contact.InstantMessengerAddress1}:{cfg.ImType}");
        }

        if (!string.IsNullOrEmpty(contact.InstantMessengerAddress2))
        {
            internalContact.ImAddresses.Add($"{contact.InstantMessengerAddress2}:{cfg.ImType}");
        }

        if (!string.IsNullOrEmpty(contact.InstantMessengerAddress3))
        {
            internalContact.ImAddresses.Add($"{contact.InstantMessengerAddress3}:{cfg.ImType}");
        }

        // The fallback chain for a contact without a DisplayName is the mailbox name, then
        // "Surname, Forename", then EmailAddress, company, web page, department, job title and
        // office location, and last a fixed placeholder.
        if (!string.IsNullOrEmpty(contact.DisplayName))
        {
            internalContact.DisplayName = contact.DisplayName;
        }
        else
        {
            Logger.Debug("otherwise generate name ...");

            if (!string.IsNullOrEmpty(mailbox?.Name))
            {
                internalContact.DisplayName = mailbox.Name;
            }
            else if (!string.IsNullOrWhiteSpace(internalContact.ForeName) && !string.IsNullOrWhiteSpace(internalContact.SurName))
            {
                // Both parts must be non-whitespace, so ForeName "Ann" with SurName "Lee" gives
                // "Lee, Ann", while a forename alone skips to the email address.
                internalContact.DisplayName = internalContact.SurName + ", " + internalContact.ForeName;
            }
            else if (!string.IsNullOrEmpty(internalContact.EmailAddress))
            {
                internalContact.DisplayName = internalContact.EmailAddress;
            }
            else if (!string.IsNullOrEmpty(contact.CompanyName))
            {
                internalContact.DisplayName = contact.CompanyName;
            }
            else if (!string.IsNullOrEmpty(contact.BusinessHomePage))
            {
                internalContact.DisplayName = contact.BusinessHomePage;
            }
            else if (!string.IsNullOrEmpty(contact.Department))
            {
                internalContact.DisplayName = contact.Department;
            }
            else if (!string.IsNullOrEmpty(contact.JobTitle))
            {
                internalContact.DisplayName = contact.JobTitle;
            }
            else if (!string.IsNullOrEmpty(contact.OfficeLocation))
            {
                internalContact.DisplayName = contact.OfficeLocation;
            }
            else
            {
                internalContact.DisplayName = "(no display name)";
            }
        }

        if (!string.IsNullOrEmpty(contact.FileAs))
        {
            internalContact.FileAs = contact.FileAs;
            // FileAsMapping is stored as its integer value, and ConvertFromInternal casts it back
            // to the enum.
            internalContact.FileAsMapping = Convert.ToInt32(contact.FileAsMapping);
        }

        return internalContact;
    }

    /// <summary>
    /// Returns the values of the first extended property whose PropertyId matches
    /// MapiPropertyDefinitions.PropertyId32995 on both Set and Id, or null when none matches.
    /// Property paths that are not a PropertyId fail the as-cast and are skipped.
    /// </summary>
    private static IList<string> ExtractEmailAddreses(Contact contact)
    {
        IList<string> plusEmailAddresses = null;

        // now some extended properties
        foreach (ExtendedProperty property in contact.ExtendedProperties)
        {
            PropertyId pId = property.PropertyPath as PropertyId;
            if (pId != null && pId.Set == MapiPropertyDefinitions.PropertyId32995.Set && pId.Id == MapiPropertyDefinitions.PropertyId32995.Id)
            {
                plusEmailAddresses = property.Values;
                break;
            }
        }

        return plusEmailAddresses;
    }

    /// <summary>
    /// Splits a "TYPE:address" value at its first colon. With no colon, every output stays null or
    /// false. isX500 is set only for an exact, case-sensitive "X500" type. The address is nulled
    /// unless IsValidEmail accepts it, while the type is still returned, so "SMTP:name" with an
    /// invalid "name" yields type "SMTP" and a null address.
    /// </summary>
    private static void GetEmailParts(string emailValue, out string emailType, out string emailAddress, out bool isX500)
    {
        emailType = null;
        emailAddress = null;
        isX500 = false;

        int pos = emailValue.IndexOf(':');
        if (pos != -1)
        {
            emailType = emailValue.Substring(0, pos);
            if (cX500.Equals(emailType))
            {
                isX500 = true;
            }

            emailAddress = emailValue.Substring(pos + 1);

            if (!emailAddress.IsValidEmail())
            {
                emailAddress = null;
            }
        }
    }

    /// <summary>
    /// Reports whether an address belongs to a public distribution list by resolving it against
    /// Active Directory contacts and checking each resolution's Mailbox type. Any exception,
    /// including the one a null address raises at IndexOf, is logged and treated as not a group.
    /// </summary>
    private static bool IsGroup(ExchangeService service, string emailAddress)
    {
        try
        {
            // Only a colon after position 0 counts as a prefix separator, so ":x" is searched as
            // it stands.
            int pos = emailAddress.IndexOf(':');
            string search = pos > 0 ? emailAddress.Substring(pos + 1) : emailAddress;

            Logger.Debug("IsGroup {0}", emailAddress);

            ResolveNamesResponse resolveResponse =
                service.ResolveName(search, ResolveNamesSearchScope.ActiveDirectoryContacts, true);

            foreach (Mailbox matched in resolveResponse.Resolutions.Cast<Resolution>().Where(x => null != x.Mailbox).Select(x => x.Mailbox))
            {
                Logger.Debug("Mailbox type for {0} is {1}", emailAddress, matched.Type);

                // The first public distribution list found returns true; mailboxes of other types
                // are passed over.
                if (matched.Type == MailboxType.PublicDL)
                {
                    return true;
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Warn("IsGroup {0} {1}", emailAddress, ex);
        }

        return false;
    }

    /// <summary>
    /// Turns a possibly prefixed or non-SMTP address into a plain one. An address that is valid
    /// once its prefix is dropped is returned without a server call. Otherwise the ResolveName
    /// results are tried first through the contacts they carry and then through the directory
    /// entries behind their mailboxes. If both find nothing the result is null, and if anything
    /// throws, including the rethrow in ResolveAddressUsingDirectory, the stripped input is
    /// returned.
    /// </summary>
    private static string ResolveEmailAddress(PrimaryContactType type, ExchangeService service, string fullEmailAddress)
    {
        // Extract email address part (handle SMTP:, x500:, etc. prefixes)
        int pos = fullEmailAddress.IndexOf(':');
        // "SMTP:name" becomes "name". Everything after the first colon is kept, so any later
        // colons remain.
        string emailAddress = pos > 0 ? fullEmailAddress.Substring(pos + 1) : fullEmailAddress;

        if (emailAddress.IsValidEmail())
        {
            Logger.Debug("No need to resolve this email address {0}", emailAddress);
            return emailAddress;
        }

        try
        {
            Logger.Debug("Resolve {0}", fullEmailAddress);

            // Resolve names using ExchangeWS
            ResolveNamesResponse resolveResponse =
                service.ResolveName(emailAddress, ResolveNamesSearchScope.ActiveDirectoryContacts, true);

            Logger.Debug("Num Resolutions {0}", resolveResponse.TotalItemsInView);
            // Materialised once so that both strategies walk the same resolutions.
            List<Resolution> names = resolveResponse.Resolutions.Cast<Resolution>().ToList();
            Logger.Debug("Resolutions {0}", names.Count);

            // Primary strategy: match by X500 group path (DN-like)
            string resolvedAddress = ResolveAddressUsingNames(type, fullEmailAddress, names);

            // Fallback: try Mailbox GAL (user) resolution
            if (string.IsNullOrEmpty(resolvedAddress))
            {
                resolvedAddress = ResolveAddressUsingDirectory(type, service, fullEmailAddress, names);
            }

            return resolvedAddress;
        }
        catch (Exception ex)
        {
            Logger.Warn("ResolveEmailAddress {0}", ex.Message);
        }

        return emailAddress;
    }

    /// <summary>
    /// Only the first resolution that carries a Contact is examined. Its picked candidate is
    /// returned even when that is null, which sends ResolveEmailAddress on to the directory
    /// strategy. A list with no contacts also yields null.
    /// </summary>
    private static string ResolveAddressUsingNames(PrimaryContactType type, string search, List<Resolution> names)
    {
        Logger.Debug("Resolving Group/DN for [{0}]", search);

        foreach (Resolution name in names.Where(x => null != x.Contact))
        {
            Logger.Debug("DN lookup id[{0}] Email1[{1}] Email2[{2}] Email3[{3}] Name[{4}] D1[{5}] D2[{6}] D3[{7}] G[{8}] S[{9}] CN[{10}] DA1[{11}] DA2[{12}] DA3[{13}] MB[{14}]",
                search,
                name.Contact.Email1Address,
                name.Contact.Email2Address,
                name.Contact.Email3Address,
                name.Contact.DisplayName,
                name.Contact.Email1DisplayName,
                name.Contact.Email2DisplayName,
                name.Contact.Email3DisplayName,
                name.Contact.GivenName,
                name.Contact.Surname,
                name.Contact.CompleteName,
                name.Contact.Email1DisplayAs,
                name.Contact.Email2DisplayAs,
                name.Contact.Email3DisplayAs,
                name.Mailbox?.EmailAddress);

            // Build candidates list from Mailbox, Email1-3, and extended properties
            List<string> candidates = SmtpEmails(search, name);

            return pickPrimaryContactView(type, candidates.ToArray());
        }

        return null;
    }

    /// <summary>
    /// Collects candidate strings for pickPrimaryContactView. The final order is the
    /// extended-property values, then the mailbox address as "SMTP:..." when its routing type is
    /// exactly "SMTP", then Email1-3, any of which may be null. Order matters because the picker's
    /// sort is stable, so the earlier of two entries with the same prefix wins. The search argument
    /// is used only for logging.
    /// </summary>
    private static List<string> SmtpEmails(string search, Resolution name)
    {
        List<string> candidates = new List<string> { name.Contact.Email1Address, name.Contact.Email2Address, name.Contact.Email3Address };

        if (null != name.Mailbox &&
            null != name.Mailbox.EmailAddress &&
            cSmtp.Equals(name.Mailbox.RoutingType))
        {
            // Inserted at the front before the extended values are prepended, which leaves it
            // after them and ahead of Email1-3.
            candidates.Insert(0, $"SMTP:{name.Mailbox.EmailAddress}");
        }

        IList<string> extendedEmailValues = ExtractEmailAddreses(name.Contact);

        if (extendedEmailValues != null)
        {
            Logger.Debug("Resolve Extended Properties {0}", search);
            candidates.InsertRange(0, extendedEmailValues);
        }

        return candidates;
    }

    /// <summary>
    /// Loads the full Contact behind each resolved Mailbox that has an ItemId and picks from its
    /// extended-property address list. The first mailbox whose contact has that list decides the
    /// result. Mailboxes without an ItemId or without the list are skipped, and null is returned if
    /// none qualifies.
    /// </summary>
    private static string ResolveAddressUsingDirectory(PrimaryContactType type, ExchangeService service, string search, List<Resolution> namesInitial)
    {
        Logger.Debug("Resolving using GAL/Directory for [{0}]", search);

        foreach (Mailbox matched in namesInitial.Where(ms => ms.Mailbox != null).Select(on => on.Mailbox))
        {
            Logger.Debug("Mailbox lookup {0} | {1} | {2} | {3} | {4} | {5}",
                matched.Name,
                matched.EmailAddress,
                matched.Type,
                matched.RoutingType,
                matched.ItemId != null ? matched.ItemId.Id : string.Empty,
                search);

            if (null != matched.ItemId)
            {
                Logger.Debug("ItemId {0} | {1} ", matched.ItemId, search);

                try
                {
                    // Load the matched object to access extended values
                    Logger.Debug("String Search {0}", search);
                    // One server round trip for each qualifying mailbox until a list is found.
                    Contact resolvedContact = service.GetContact(matched.ItemId);

                    if (null != resolvedContact)
                    {
                        //Smtp address List or ExchangeX500 list
                        IList<string> matchedEmailValues = ExtractEmailAddreses(resolvedContact);
                        if (null != matchedEmailValues)
                        {
                            Logger.Debug("Mailbox Candidates {0} ", search);
                            return pickPrimaryContactView(type, matchedEmailValues.ToArray());
                        }
                    }
                }
                catch (Exception)
                {
                    Logger.Warn("With search:{0} and itemId is {1}", search, matched.ItemId);
                    // Rethrown after logging, which ends the loop; ResolveEmailAddress catches it
                    // and falls back to the stripped input.
                    throw;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Choose Primary Contact View
    /// </summary>
    private static string pickPrimaryContactView(PrimaryContactType type, string[] emails)
    {
        // Chooses the first candidate that starts with the preferred prefix, "SMTP:" or "X500:"
        // according to configuration, and returns the text after the cut length, or null when none
        // matches. Candidates are ordered by their leading characters with an ordinal comparer,
        // which puts null keys first and uppercase before lowercase. For example, ["smtp:b",
        // "SMTP:a", null] sorts to [null, "SMTP:a", "smtp:b"] and yields "a".
        string refinedEmail = null;

        string preference = type == PrimaryContactType.SMTP ? $"{cSmtp}:" : $"{cX500}:";

        // Serves both as the number of characters cut from a matching candidate and as the length
        // of the sort key; 5 is the length of "SMTP:".
        int emailDescriptionLength = type == PrimaryContactType.SMTP ? 5 : 4;

        foreach (string email in emails.OrderBy(x => x != null && x.Length >= emailDescriptionLength ? x.Substring(0, emailDescriptionLength) : x, StringComparer.Ordinal))
        {
            string emailCandidate = !string.IsNullOrEmpty(email) && email.StartsWith(preference)
                ? email.Substring(emailDescriptionLength)
                : null;

            // Access Control Entries may be SMTP: (notice capitalization)
            // otherwise look for "smtp:" case insensitive
            if (emailCandidate == null)
            {
                // Each candidate is retried ignoring case. Exact-case entries sort ahead of other
                // casings, so this match is only reached when no exact-case candidate came first.
                emailCandidate = !string.IsNullOrEmpty(email) && email.StartsWith(preference, StringComparison.OrdinalIgnoreCase)
                    ? email.Substring(emailDescriptionLength)
                    : null;
            }

            if (emailCandidate != null)
            {
                refinedEmail = emailCandidate;
                Logger.Debug("Primary email: {0}", refinedEmail);
                break;
            }
        }

        return refinedEmail;
    }

    /// <summary>
    /// Builds a new import message holding a fresh Contact from an InternalContact. Fields are
    /// copied only when non-empty, apart from the business address parts. The InternalContact
    /// passed in is modified when its forename and surname are filled from the display name.
    /// Display names are set before email addresses because the DisplayAs strings read DisplayName
    /// back from the Contact.
    /// </summary>
    public static ContactImportMessage ConvertFromInternal(Configuration cfg, InternalContact internalContact)
    {
        Logger.Debug("Converting internal contact");

        ContactImportMessage message = new ContactImportMessage(internalContact.Id, 0);
        message.SetContact(new Contact());
        CompleteName completeName = new CompleteName();

        if (string.IsNullOrEmpty(internalContact.ForeName) && string.IsNullOrEmpty(internalContact.SurName) && !string.IsNullOrEmpty(internalContact.DisplayName))
        {
            // The name is split only when both parts are missing and a display name exists; an
            // empty NameParts result leaves them unset.
            NameParts nameParts = NameHelper.GetNameParts(internalContact.DisplayName, false);
            if (!nameParts.IsEmpty)
            {
                internalContact.ForeName = nameParts.Forename;
                internalContact.SurName = nameParts.Surname;
            }
        }

        if (!string.IsNullOrEmpty(internalContact.ForeName))
        {
            message.GetContact().GivenName = internalContact.ForeName;
            completeName.FirstName = internalContact.ForeName;
        }

        if (!string.IsNullOrEmpty(internalContact.SurName))
        {
            message.GetContact().Surname = internalContact.SurName;
            completeName.LastName = internalContact.SurName;
        }

        if (!string.IsNullOrEmpty(internalContact.MiddleName))
        {
            message.GetContact().MiddleName = internalContact.MiddleName;
            completeName.MiddleName = internalContact.MiddleName;
        }

        if (!string.IsNullOrEmpty(internalContact.Postfix))
        {
            message.GetContact().Generation = internalContact.Postfix;
            completeName.Suffix = internalContact.Postfix;
        }

        if (!string.IsNullOrEmpty(internalContact.Nickname))
        {
            message.GetContact().Nickname = internalContact.Nickname;
            completeName.Nickname = internalContact.Nickname;
        }

        // Prefix is carried only in CompleteName.
        if (!string.IsNullOrEmpty(internalContact.Prefix))
        {
            completeName.Title = internalContact.Prefix;
        }

        // DisplayName also seeds FileAs with a LastCommaFirst mapping. An explicit FileAs below
        // overrides both, so this block has to come first.
        if (!string.IsNullOrEmpty(internalContact.DisplayName))
        {
            message.GetContact().DisplayName = internalContact.DisplayName;
            message.GetContact().FileAs = internalContact.DisplayName;
            completeName.FullName = internalContact.DisplayName;
            message.GetContact().FileAsMapping = FileAsMapping.LastCommaFirst;
        }

        // The stored integer is cast back to FileAsMapping, which reverses the Convert.ToInt32 in
        // CreateInternalFromContact.
        if (!string.IsNullOrEmpty(internalContact.FileAs))
        {
            message.GetContact().FileAs = internalContact.FileAs;
            message.GetContact().FileAsMapping = (FileAsMapping)internalContact.FileAsMapping;
        }

        // CompleteName is attached even when none of its parts were set.
        message.GetContact().CompleteName = completeName;

        // An HTML body wins over plain comments, and at most one body is written.
        if (!string.IsNullOrEmpty(internalContact.HtmlComments))
        {
            message.GetContact().Body = new Body(internalContact.HtmlComments, BodyType.Html);
        }
        else if (!string.IsNullOrEmpty(internalContact.Comments))
        {
            message.GetContact().Body = new Body(internalContact.Comments, BodyType.Text);
        }

        if (!string.IsNullOrEmpty(internalContact.Profession))
        {
            message.GetContact().Profession = internalContact.Profession;
        }

        // A date equal to DateTimeUtility.EpochTime counts as unset and is not written.
        if (internalContact.RawBirthday != DateTimeUtility.EpochTime)
        {
            message.GetContact().Birthday = internalContact.RawBirthday;
        }

        // The business address is all-or-nothing. If every part is empty, only
        // BusinessAddressStreet is set, to an empty string; otherwise all five parts are copied,
        // empty ones included.
        if (string.IsNullOrEmpty(internalContact.WorkAddressStreet) && string.IsNullOrEmpty(internalContact.WorkAddressCity) && string.IsNullOrEmpty(internalContact.WorkAddressState) && string.IsNullOrEmpty(internalContact.WorkAddressCountry) && string.IsNullOrEmpty(internalContact.WorkAddressPostCode))
        {
            message.GetContact().BusinessAddressStreet = string.Empty;
        }
        else
        {
            message.GetContact().BusinessAddressStreet = internalContact.WorkAddressStreet;
            message.GetContact().BusinessAddressCity = internalContact.WorkAddressCity;
            message.GetContact().BusinessAddressState = internalContact.WorkAddressState;
            message.GetContact().BusinessAddressCountry = internalContact.WorkAddressCountry;
            message.GetContact().BusinessAddressPostalCode = internalContact.WorkAddressPostCode;
        }

        if (!string.IsNullOrEmpty(internalContact.OtherAddress))
        {
            message.GetContact().OtherAddress = internalContact.OtherAddress;
        }

        if (!string.IsNullOrEmpty(internalContact.OtherAddressStreet))
        {
            message.GetContact().OtherAddressStreet = internalContact.OtherAddressStreet;
        }

        if (!string.IsNullOrEmpty(internalContact.OtherAddressCity))
        {
            message.GetContact().OtherAddressCity = internalContact.OtherAddressCity;
        }

        if (!string.IsNullOrEmpty(internalContact.OtherAddressState))
        {
            message.GetContact().OtherAddressState = internalContact.OtherAddressState;
        }

        if (!string.IsNullOrEmpty(internalContact.OtherAddressCountry))
        {
            message.GetContact().OtherAddressCountry = internalContact.OtherAddressCountry;
        }

        if (!string.IsNullOrEmpty(internalContact.OtherAddressPostCode))
        {
            message.GetContact().OtherAddressPostalCode = internalContact.OtherAddressPostCode;
        }

        if (!string.IsNullOrEmpty(internalContact.HomeAddress))
        {
            message.GetContact().HomeAddress = internalContact.HomeAddress;
        }

        if (!string.IsNullOrEmpty(internalContact.HomeAddressStreet))
        {
            message.GetContact().HomeAddressStreet = internalContact.HomeAddressStreet;
        }

        if (!string.IsNullOrEmpty(internalContact.HomeAddressCity))
        {
            message.GetContact().HomeAddressCity = internalContact.HomeAddressCity;
        }

        if (!string.IsNullOrEmpty(internalContact.HomeAddressState))
        {
            message.GetContact().HomeAddressState = internalContact.HomeAddressState;
        }

        if (!string.IsNullOrEmpty(internalContact.HomeAddressCountry))
        {
            message.GetContact().HomeAddressCountry = internalContact.HomeAddressCountry;
        }

        if (!string.IsNullOrEmpty(internalContact.HomeAddressPostCode))
        {
            message.GetContact().HomeAddressPostalCode = internalContact.HomeAddressPostCode;
        }

        if (internalContact.Anniversary != DateTimeUtility.EpochTime)
        {
            message.GetContact().WeddingAnniversary = internalContact.Anniversary;
        }

        if (!string.IsNullOrEmpty(internalContact.Spouse))
        {
            message.GetContact().SpouseName = internalContact.Spouse;
        }

        if (!string.IsNullOrEmpty(internalContact.Assistant))
        {
            message.GetContact().AssistantName = internalContact.Assistant;
        }

        if (!string.IsNullOrEmpty(internalContact.Title))
        {
            message.GetContact().JobTitle = internalContact.Title;
        }

        if (!string.IsNullOrEmpty(internalContact.Department))
        {
            message.GetContact().Department = internalContact.Department;
        }

        if (!string.IsNullOrEmpty(internalContact.Manager))
        {
            message.GetContact().Manager = internalContact.Manager;
        }

        if (!string.IsNullOrEmpty(internalContact.Location))
        {
            message.GetContact().OfficeLocation = internalContact.Location;
        }

        if (!string.IsNullOrEmpty(internalContact.Organisation))
        {
            message.GetContact().CompanyName = internalContact.Organisation;
        }

        if (!string.IsNullOrEmpty(internalContact.OfficePhoneNumber))
        {
            message.GetContact().BusinessPhone = internalContact.OfficePhoneNumber;
        }

        if (!string.IsNullOrEmpty(internalContact.OfficePhoneNumber2))
        {
            message.GetContact().BusinessPhone2 = internalContact.OfficePhoneNumber2;
        }

        if (!string.IsNullOrEmpty(internalContact.FaxNumber))
        {
            message.GetContact().BusinessFax = internalContact.FaxNumber;
        }

        if (!string.IsNullOrEmpty(internalContact.HomePhoneNumber))
        {
            message.GetContact().HomePhone = internalContact.HomePhoneNumber;
        }

        if (!string.IsNullOrEmpty(internalContact.HomePhoneNumber2))
        {
            message.GetContact().HomePhone2 = internalContact.HomePhoneNumber2;
        }

        if (!string.IsNullOrEmpty(internalContact.HomeFaxNumber))
        {
            message.GetContact().HomeFax = internalContact.HomeFaxNumber;
        }

        if (!string.IsNullOrEmpty(internalContact.MobilePhoneNumber))
        {
            message.GetContact().MobilePhone = internalContact.MobilePhoneNumber;
        }

        if (!string.IsNullOrEmpty(internalContact.PagerNumber))
        {
            message.GetContact().Pager = internalContact.PagerNumber;
        }

        if (!string.IsNullOrEmpty(internalContact.OtherPhoneNumber))
        {
            message.GetContact().OtherPhone = internalContact.OtherPhoneNumber;
        }

        if (!string.IsNullOrEmpty(internalContact.AssistantPhoneNumber))
        {
            message.GetContact().AssistantPhone = internalContact.AssistantPhoneNumber;
        }

        if (!string.IsNullOrEmpty(internalContact.CarPhoneNumber))
        {
            message.GetContact().CarPhone = internalContact.CarPhoneNumber;
        }

        if (!string.IsNullOrEmpty(internalContact.CallbackPhoneNumber))
        {
            message.GetContact().CallbackPhone = internalContact.CallbackPhoneNumber;
        }

        if (!string.IsNullOrEmpty(internalContact.CompanyPhoneNumber))
        {
            message.GetContact().CompanyPhone = internalContact.CompanyPhoneNumber;
        }

        if (!string.IsNullOrEmpty(internalContact.WorkWebSite))
        {
            message.GetContact().BusinessHomePage = internalContact.WorkWebSite;
        }

        // IM entries are "address:type" strings. Only the text before the first colon is kept,
        // lowercased and passed by reference through DomainReplacer, which may rewrite it. Slots
        // follow list position, so an empty first entry leaves InstantMessengerAddress1 unset, and
        // entries past the third are ignored.
        for (int imIndex = 0; imIndex < internalContact.ImAddresses.Count; imIndex++)
        {
            string imValue = internalContact.ImAddresses[imIndex];
            if (!string.IsNullOrEmpty(imValue))
            {
                string[] imParts = imValue.Split(':');
                if (imParts.Length != 0 && !string.IsNullOrEmpty(imParts[0]))
                {
                    string imAddress = imParts[0].ToLowerInvariant();
                    DomainReplacer.ReplaceDomainAddreses(ref imAddress, DomainReplacementType.Email, cfg, null);

                    if (imIndex == 0)
                    {
                        message.GetContact().InstantMessengerAddress1 = imAddress;
                    }
                    else if (imIndex == 1)
                    {
                        message.GetContact().InstantMessengerAddress2 = imAddress;
                    }
                    else if (imIndex == 2)
                    {
                        message.GetContact().InstantMessengerAddress3 = imAddress;
                    }
                }
            }
        }

        // Email entries use the "address:flag" form built on export and need at least two
        // colon-separated parts, with part 0 as the address. As with IM addresses, list position
        // picks Email1, 2 or 3, and entries past the third are dropped. Only Email1 also gets a
        // display name and the SMTP type.
        for (int emailIndex = 0; emailIndex < internalContact.EmailAddresses.Count; emailIndex++)
        {
            string emailValue = internalContact.EmailAddresses[emailIndex];
            if (!string.IsNullOrEmpty(emailValue))
            {
                string[] emailParts = emailValue.Split(':');
                if (emailParts.Length >= 2 && !string.IsNullOrEmpty(emailParts[0]))
                {
                    string address = emailParts[0].ToLowerInvariant();
                    DomainReplacer.ReplaceDomainAddreses(ref address, DomainReplacementType.Email, cfg, null);

                    if (emailIndex == 0)
                    {
                        message.GetContact().Email1Address = address;
                        message.GetContact().Email1DisplayName = address;
                        message.GetContact().Email1Type = cSmtp;
                        // A DisplayName of "Lee, Ann" and an address "a" give "Lee, Ann (a)"; with
                        // no display name the result begins with a space.
                        message.GetContact().Email1DisplayAs = string.Format("{0} ({1})", message.GetContact().DisplayName, address);
                    }
                    else if (emailIndex == 1)
                    {
                        message.GetContact().Email2Address = address;
                        message.GetContact().Email2DisplayAs = string.Format("{0} ({1})", message.GetContact().DisplayName, address);
                    }
                    else if (emailIndex == 2)
                    {
                        message.GetContact().Email3Address = address;
                        message.GetContact().Email3DisplayAs = string.Format("{0} ({1})", message.GetContact().DisplayName, address);
                    }
                }
            }
        }

        // Tags the new contact with a MigrationSourceId extended property, derived from the
        // internal contact's metadata id through StringUtil.GetTagOrMd5.
        message.GetContact().ExtendedProperties.Add(new ExtendedProperty(new PropertyName("MigrationSourceId"), StringUtil.GetTagOrMd5(internalContact.GetMetadataId())));

        return message;
    }
}
