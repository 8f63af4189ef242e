/*
 * Builds migration-side group and contact objects from Domino documents, and formats a document's
 * UniversalID together with a context string. CreateContactFromDocument reads many items one by
 * one and copies each value onto the contact only when it is non-empty, so whatever the contact
 * already holds stays in place for missing items. Every email-like value, whether from a document
 * or a single entry, goes through MakeAddress. MakeAddress shares an isFirstEmail flag and a list
 * of addresses already seen across calls, so only the first accepted address is marked primary and
 * repeats are skipped. All item names, format strings and fixed values come from StringLookup by
 * number.
 */
using System;
using System.Collections.Generic;
namespace mireza.Migration.Notes;

internal sealed class ExportHelper
{
    public ExportHelper()
    {

    }

    /// <summary>
    /// Shared by every call; this class reads only IsTraceEnabled, which decides whether
    /// CreateContactFromDocument dumps the document's items.
    /// </summary>
    private static NLog.Logger logger = NLog.LogManager.GetLogger(StringLookup.Get(1109012570));

    /// <summary>
    /// Returns the UniversalID of the document formatted together with the context.
    /// return null on any error
    /// </summary>
    /// <param name="document"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    public static string FormatDocumentPath(Domino.NotesDocument document, string context)
    {
        // Any exception turns into a null result, including the NullReferenceException raised when
        // document is null, so callers must check for null.
        try
        {
            // The looked-up format string receives the UniversalID as argument 0 and context as
            // argument 1; its placeholders decide which of them appear and in what order.
            return string.Format(StringLookup.Get(1109012647), document.UniversalID, context);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Returns the UniversalID of the document formatted as a link together with the context.
    /// returns null on any error
    /// </summary>
    /// <param name="document"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    public static string FormatDocumentLink(Domino.NotesDocument document, string context)
    {
        try
        {
            // Same pattern as FormatDocumentPath, with a different looked-up format; a null
            // document or a format error yields null.
            return string.Format(StringLookup.Get(1109012659), document.UniversalID, context);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Creates a group from a group document and returns its member entries.
    /// </summary>
    /// <param name="configuration"></param>
    /// <param name="session"></param>
    /// <param name="db"></param>
    /// <param name="id"></param>
    /// <param name="address"></param>
    /// <param name="migratedViaIMAP"></param>
    /// <returns></returns>
    public static mireza.Migration.Core.InternalGroup CreateInternalGroup(mireza.Migration.Core.Configuration configuration, Domino.NotesSession session, Domino.NotesDocument db, string id, string address, ref System.Collections.Generic.List<string> migratedViaIMAP)
    {
        // The id and the address book come straight from the arguments and a fixed lookup value,
        // not from the document.
        mireza.Migration.Core.InternalGroup group = new mireza.Migration.Core.InternalGroup(configuration, address);
        group.Id = id;
        group.AddressBook = StringLookup.Get(1109012637);
        // The first text of one item becomes the group name; a missing or empty value falls back
        // to a fixed looked-up name, so Name is never left unset.
        string displayName = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012734));
        if (!string.IsNullOrEmpty(displayName))
        {
            group.Name = displayName;
        }
        else
        {
            group.Name = StringLookup.Get(1109012687);
        }

        // The caller's list variable is overwritten with whatever list the reader returns, not
        // appended to, so any earlier contents are lost to the caller.
        migratedViaIMAP = NoteFieldReader.GetItemTextList(db, StringLookup.Get(1109012694));
        return group;
    }

    /// <summary>
    /// Builds a contact from one raw address; if MakeAddress can neither accept nor resolve it to a
    /// valid email, the contact is returned without any email address.
    /// </summary>
    public static mireza.Migration.Core.InternalContact CreateContactFromEntry(mireza.Migration.Core.Configuration configuration, Domino.NotesSession session, string id, string emailAddress, string displayName, string address)
    {
        mireza.Migration.Core.InternalContact contact = new mireza.Migration.Core.InternalContact(configuration, address);
        contact.Id = id;
        contact.AddressBook = StringLookup.Get(1109012637);

        // A fresh flag and list mean the single address, if accepted, is added as the primary one.
        bool isFirstEmail = true;
        List<string> migratedViaIMAP = new List<string>();
        MakeAddress(configuration, session, emailAddress, contact, ref isFirstEmail, ref migratedViaIMAP);
        // The given displayName replaces the contact's display name only when it is non-empty.
        if (!string.IsNullOrEmpty(displayName))
        {
            contact.DisplayName = displayName;
        }
        return contact;
    }

    public static mireza.Migration.Core.InternalContact CreateContactFromDocument(mireza.Migration.Core.Configuration configuration, Domino.NotesSession session, Domino.NotesDocument db, string id, string address)
    {
        mireza.Migration.Core.InternalContact contact = new mireza.Migration.Core.InternalContact(configuration, address);
        contact.Id = id;
        contact.AddressBook = StringLookup.Get(1109012637);

        // The full item dump is done only under trace logging, so normal runs skip reading every
        // item.
        if (logger.IsTraceEnabled)
        {
            NoteFieldReader.ReadItems(configuration, db, StringLookup.Get(1109016047));
        }

        // The variable named email is reused for every plain text field below, not only for
        // addresses; each value is assigned only when non-empty.
        var email = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012776));
        if (!string.IsNullOrEmpty(email))
        {
            contact.Prefix = email;
        }
        email = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012796));
        if (!string.IsNullOrEmpty(email))
        {
            contact.ForeName = email;
        }
        email = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012748));
        if (!string.IsNullOrEmpty(email))
        {
            contact.MiddleName = email;
        }
        email = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012760));
        if (!string.IsNullOrEmpty(email))
        {
            contact.SurName = email;
        }
        email = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012841));
        if (!string.IsNullOrEmpty(email))
        {
            contact.Postfix = email;
        }

        bool isFirstEmail = true;
        List<string> migratedViaIMAP = new List<string>();
        MakeAddress(configuration, session, NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012860)), contact, ref isFirstEmail, ref migratedViaIMAP);
        MakeAddress(configuration, session, NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012806)), contact, ref isFirstEmail, ref migratedViaIMAP);
        MakeAddress(configuration, session, NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012820)), contact, ref isFirstEmail, ref migratedViaIMAP);
        MakeAddress(configuration, session, NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012902)), contact, ref isFirstEmail, ref migratedViaIMAP);
        MakeAddress(configuration, session, NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012917)), contact, ref isFirstEmail, ref migratedViaIMAP);
        MakeAddress(configuration, session, NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012869)), contact, ref isFirstEmail, ref migratedViaIMAP);
        MakeAddress(configuration, session, NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012887)), contact, ref isFirstEmail, ref migratedViaIMAP);

        email = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012965));
        if (!string.IsNullOrEmpty(email))
        {
            // The value is parsed as a Notes name and its abbreviated form overrides any display
            // name. If the item is empty or CreateName returns null, the contact falls back to
            // BuildDisplayName below.
            Domino.NotesName internetName = session.CreateName(email, string.Empty);
            if (internetName != null)
            {
                contact.DisplayName = internetName.Abbreviated;
            }
        }
        // Runs after the name parts are set, so BuildDisplayName can use Prefix, ForeName,
        // MiddleName, SurName and Postfix.
        if (string.IsNullOrEmpty(contact.DisplayName))
        {
            contact.DisplayName = contact.BuildDisplayName();
        }

        // Work address parts are each set only when non-empty. ConcatLines still receives all five
        // raw values, including null or empty ones, and how it handles those is up to StringUtil.
        string street = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012982));
        if (!string.IsNullOrEmpty(street))
        {
            contact.WorkAddressStreet = street;
        }
        string city = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012956));
        if (!string.IsNullOrEmpty(city))
        {
            contact.WorkAddressCity = city;
        }
        string state = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012011));
        if (!string.IsNullOrEmpty(state))
        {
            contact.WorkAddressState = state;
        }
        string code = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012025));
        if (!string.IsNullOrEmpty(code))
        {
            contact.WorkAddressPostCode = code;
        }
        string country = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109011977));
        if (!string.IsNullOrEmpty(country))
        {
            contact.WorkAddressCountry = country;
        }
        contact.WorkAddress = mireza.Common.StringUtil.ConcatLines(new string[] { street, city, state, code, country });

        // The street, city, state, code and country variables are reused for the home address.
        // Each is reassigned before use, so no work values carry over.
        street = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109011989));
        if (!string.IsNullOrEmpty(street))
        {
            contact.HomeAddressStreet = street;
        }
        city = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012065));
        if (!string.IsNullOrEmpty(city))
        {
            contact.HomeAddressCity = city;
        }
        state = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012086));
        if (!string.IsNullOrEmpty(state))
        {
            contact.HomeAddressState = state;
        }
        code = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012042));
        if (!string.IsNullOrEmpty(code))
        {
            contact.HomeAddressPostCode = code;
        }
        country = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012032));
        if (!string.IsNullOrEmpty(country))
        {
            contact.HomeAddressCountry = country;
        }
        contact.HomeAddress = mireza.Common.StringUtil.ConcatLines(new string[] { street, city, state, code, country });

        // The same pattern is repeated a third time for the other address.
        street = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012050));
        if (!string.IsNullOrEmpty(street))
        {
            contact.OtherAddressStreet = street;
        }
        city = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012153));
        if (!string.IsNullOrEmpty(city))
        {
            contact.OtherAddressCity = city;
        }
        state = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012105));
        if (!string.IsNullOrEmpty(state))
        {
            contact.OtherAddressState = state;
        }
        code = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012120));
        if (!string.IsNullOrEmpty(code))
        {
            contact.OtherAddressPostCode = code;
        }
        country = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012201));
        if (!string.IsNullOrEmpty(country))
        {
            contact.OtherAddressCountry = country;
        }
        contact.OtherAddress = mireza.Common.StringUtil.ConcatLines(new string[] { street, city, state, code, country });

        email = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012214));
        if (!string.IsNullOrEmpty(email))
        {
            contact.Comments = email;
        }

        // GetItemDate returns DateTime.MinValue when there is no date, and that value is treated
        // as "no date". A stored date equal to MinValue would therefore be skipped.
        DateTime dateTime = NoteFieldReader.GetItemDate(db, StringLookup.Get(1109012168));
        if (dateTime != DateTime.MinValue)
        {
            contact.RawBirthday = dateTime;
            // The text form uses a looked-up format and an explicit culture, so the birthday
            // string does not depend on the machine's current culture.
            contact.TextBirthDay = dateTime.ToString(StringLookup.Get(1109012185), new System.Globalization.CultureInfo(StringLookup.Get(1109012264)));
        }

        dateTime = NoteFieldReader.GetItemDate(db, StringLookup.Get(1109012284));
        if (dateTime != DateTime.MinValue)
        {
            contact.Anniversary = dateTime;
        }
        email = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012234));
        if (!string.IsNullOrEmpty(email))
        {
            contact.Spouse = email;
        }
        // The first item is preferred; the second item is read only when the first is missing or
        // empty.
        email = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012253));
        if (!string.IsNullOrEmpty(email))
        {
            contact.AssistantEmail = email;
        }
        else
        {
            email = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012332));
            if (!string.IsNullOrEmpty(email))
            {
                contact.AssistantEmail = email;
            }
        }
        email = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012347));
        if (!string.IsNullOrEmpty(email))
        {
            contact.Assistant = email;
        }
        email = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012299));
        if (!string.IsNullOrEmpty(email))
        {
            contact.Title = email;
        }
        email = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012316));
        if (!string.IsNullOrEmpty(email))
        {
            contact.Department = email;
        }
        email = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012395));
        if (!string.IsNullOrEmpty(email))
        {
            contact.Manager = email;
        }
        email = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109015281));
        if (!string.IsNullOrEmpty(email))
        {
            contact.Location = email;
        }
        email = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012413));
        if (!string.IsNullOrEmpty(email))
        {
            contact.Organisation = email;
        }
        email = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012363));
        if (!string.IsNullOrEmpty(email))
        {
            contact.WorkWebSite = email;
        }
        email = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012381));
        if (!string.IsNullOrEmpty(email))
        {
            contact.PersonalWebSite = email;
        }

        email = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012462));
        if (!string.IsNullOrEmpty(email))
        {
            contact.OfficePhoneNumber = email;
        }
        email = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012470));
        if (!string.IsNullOrEmpty(email))
        {
            contact.HomePhoneNumber = email;
        }
        email = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109012420));
        if (!string.IsNullOrEmpty(email))
        {
            contact.MobilePhoneNumber = email;
        }
        email = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109011502));
        if (!string.IsNullOrEmpty(email))
        {
            contact.FaxNumber = email;
        }
        email = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109011507));
        if (!string.IsNullOrEmpty(email))
        {
            contact.HomeFaxNumber = email;
        }
        email = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109011482));
        if (!string.IsNullOrEmpty(email))
        {
            contact.PagerNumber = email;
        }
        email = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109011558));
        if (!string.IsNullOrEmpty(email))
        {
            contact.OtherPhoneNumber = email;
        }
        email = NoteFieldReader.GetFirstItemText(db, StringLookup.Get(1109011570));
        // The IM entry is built from the item value as argument 0 and a fixed looked-up value as
        // argument 1. It is added to ImAddresses, not assigned, so any earlier entries stay.
        if (!string.IsNullOrEmpty(email))
        {
            contact.ImAddresses.Add(string.Format(StringLookup.Get(1109011550), email, StringLookup.Get(1109011536)));
        }
        return contact;
    }

    /// <summary>
    /// Normalises one raw address and adds it to the contact at most once per migratedViaIMA list.
    /// Null or empty input is ignored.
    /// </summary>
    private static void MakeAddress(mireza.Migration.Core.Configuration configuration, Domino.NotesSession session,
    string rawAddress, mireza.Migration.Core.InternalContact contact, ref bool isFirstEmail, ref List<string> migratedViaIMA)
    {
        if (string.IsNullOrEmpty(rawAddress))
        {
            return;
        }
        rawAddress = rawAddress.ToLowerInvariant();
        if (!mireza.Common.StringUtil.IsValidEmail(rawAddress))
        {
            // A value that is not a valid email is resolved as a Notes name using the configured
            // contacts setting. If that still gives no valid email, the value is dropped silently
            // and isFirstEmail stays unchanged for the next call.
            mireza.Common.NameValueStringPair pair = NotesMailImporter.ResolveNameEntry(configuration, session, rawAddress, configuration.NotesNameResolutionContacts);
            if (!mireza.Common.StringUtil.IsValidEmail(pair.Value))
            {
                return;
            }
            // A resolved address is used as returned, not lowercased again, so the repeat check
            // compares it exactly.
            rawAddress = pair.Value;
        }
        if (!migratedViaIMA.Contains(rawAddress))
        {
            contact.AddEmailAddress(rawAddress + StringLookup.Get(1109013246) + isFirstEmail.ToString(), isFirstEmail);
            // Cleared only after an address is actually added, so skipped or repeated addresses
            // never use up the primary slot.
            isFirstEmail = false;
            migratedViaIMA.Add(rawAddress);
            // EmailAddress keeps the first address that reaches this point; later addresses never
            // replace it.
            if (string.IsNullOrEmpty(contact.EmailAddress))
            {
                contact.EmailAddress = rawAddress;
            }
        }
    }
}
