/*
 * Builds distribution-list items and their member properties from a list of Exchange items. For
 * each member, GenerateContactEntryID wraps the item's own entry ID between a fixed prefix and a
 * type-dependent flag block, and GenerateCachedEntryIDs encodes its display name and address. Both
 * lists are filled in member order, so index i in one matches index i in the other.
 * BuildExtendedProperties returns just these two properties, while CreateListItem also picks the
 * item type for the target platform and sets the subject, body and name properties.
 */
using Independentsoft.Exchange;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using NLog;

internal sealed class ContactListItemBuilder
{
    /// <summary>
    /// Every member is static, and this constructor does nothing.
    /// </summary>
    public ContactListItemBuilder()
    {
    }

    private static Logger Logger = LogManager.GetLogger("Migration.ExchangeWS.Importer.Helper.GroupAssociation");

    /// <summary>
    /// Decodes the item's base64 EntryId to hex and appends it after the fixed prefix and the flag
    /// block from GenerateMapiEntryIDFlags. It then turns the whole hex string back into bytes and
    /// returns them as base64. An EntryId that is not valid base64 makes Convert.FromBase64String
    /// throw a FormatException to the caller.
    /// </summary>
    private static string GenerateContactEntryID(Item item, int flags)
    {
        Logger.Debug(String.Format("UserOperationExchangeWS.GenerateContactEntryID Converting Contact {0}", item.EntryId));
        return Convert.ToBase64String(StringUtil.HexStringToByteArray("00000000622c737d82644c1bb1f524af3da876f3" + GenerateMapiEntryIDFlags(item, flags) + StringUtil.ToHexString(Convert.FromBase64String(item.EntryId))));
    }

    /// <summary>
    /// Chooses the flag block by item type. A Contact uses the flags argument: 2 and 3 have their
    /// own blocks, and any other value falls to the default. A DistributionList has a block of its
    /// own, and any other item gets the Contact default. Both callers pass 1, so contacts here
    /// always take the default.
    /// </summary>
    private static string GenerateMapiEntryIDFlags(Item item, int flags)
    {
        if (item is Contact)
        {
            switch (flags)
            {
                case 2:
                    return "00000000aaaf";
                case 3:
                    return "00000000aaa3";
                default:
                    return "00000000aaa9";
            }
        }
        else
        {
            if (item is DistributionList)
            {
                return "00000000aaae";
            }
            else
            {
                return "00000000aaa9";
            }
        }
    }

    /// <summary>
    /// Builds the one-off member entry as the fixed header followed by width-4 hex encodings from
    /// StringUtil.ConvertToHex. For a contact these are its FileAs, the literal SMTP and its
    /// Email1Address; for a distribution list they are its DisplayName and the literal etdl. For
    /// any other item type cachedEntryIds stays null and is passed on to HexStringToByteArray as it
    /// is.
    /// </summary>
    private static string GenerateCachedEntryIDs(Item item)
    {
        string returnString = "01050000";
        string cachedEntryIds = null;

        string originalName = null;
        string email1Address = null;

        if (item is Contact)
        {
            originalName = ((Contact)item).FileAs;
            email1Address = ((Contact)item).Email1Address;

            Logger.Debug(String.Format("UserOperationExchangeWS.GenerateCachedEntryIDs Converting Contact.FileAs {0} and Contact.Email1Address {1}", item.EntryId, originalName, email1Address));
            // A missing FileAs becomes "-", so the name block is never empty, while a missing
            // address is encoded from an empty string.
            string originalNameHex = StringUtil.ConvertToHex((String.IsNullOrEmpty(originalName)) ? "-" : originalName, 4);
            string emailHex1 = StringUtil.ConvertToHex("SMTP", 4);
            string emailHex2 = StringUtil.ConvertToHex((String.IsNullOrEmpty(email1Address)) ? "" : email1Address, 4);

            cachedEntryIds = returnString + originalNameHex + emailHex1 + emailHex2;
        }
        else
        {
            if (item is DistributionList)
            {
                Logger.Debug(String.Format("UserOperationExchangeWS.GenerateCachedEntryIDs Converting DistributionList {0}", item.EntryId));

                string originalNameHex = StringUtil.ConvertToHex((String.IsNullOrEmpty(item.DisplayName)) ? "-" : item.DisplayName, 4);
                string distListEmail = StringUtil.ConvertToHex("etdl", 4);

                cachedEntryIds = returnString + originalNameHex + distListEmail;
            }
        }

        return Convert.ToBase64String(StringUtil.HexStringToByteArray(cachedEntryIds));
    }

    /// <summary>
    /// Returns an empty list when contacts is empty, because the two properties are added only
    /// after at least one member has been encoded. A null contacts list makes the foreach throw a
    /// NullReferenceException.
    /// </summary>
    public static List<Property> BuildExtendedProperties(List<Item> contacts)
    {
        List<Property> distributionListProperties = new List<Property>();

        List<string> kmsExtendedAB = new List<string>();
        List<string> pidLidDistributionListOneOffMembers = new List<string>();

        foreach (Item cont in contacts)
        {
            kmsExtendedAB.Add(GenerateContactEntryID(cont, 1));
            pidLidDistributionListOneOffMembers.Add(GenerateCachedEntryIDs(cont));
        }

        if (kmsExtendedAB.Count > 0)
        {
            distributionListProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.PropertyId32853, kmsExtendedAB));
            distributionListProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.PropertyId32852, pidLidDistributionListOneOffMembers));
        }

        return distributionListProperties;
    }

    /// <summary>
    /// A platform that PlatformVersionHelper reports as newer than 2007 gets a DistributionList.
    /// Otherwise Exchange2007 gets a Message with item class IPM.Note.DistList, and any other
    /// platform gets a DistributionList.
    /// </summary>
    public static Item CreateListItem(string name, List<Item> contacts, MigrationPlatformImport importPlatform)
    {
        Item dList = null;

        if (PlatformVersionHelper.IsExchangeWSImportVersionNewerThan2007(importPlatform))
        {

            dList = new DistributionList();
        }
        else // 2007 does not support distribution list and creates invalid non displayable items
        {
            if (importPlatform == MigrationPlatformImport.Exchange2007)
            {
                dList = new Message
                {
                    ItemClass = "IPM.Note.DistList"
                };
            }
            else
            {
                dList = new DistributionList();
            }
        }

        // The name also fills a plain-text body and three name properties below, each set to
        // StringUtil.GetTagOrMd5(name) rather than to the raw name.
        dList.Subject = name;
        dList.Body = new Body(name, BodyType.Text);

        // Built the same way as in BuildExtendedProperties, so the two lists stay aligned by
        // member position.
        List<string> kmsExtendedAB = new List<string>();
        List<string> pidLidDistributionListOneOffMembers = new List<string>();
        foreach (Item cont in contacts)
        {
            kmsExtendedAB.Add(GenerateContactEntryID(cont, 1));
            pidLidDistributionListOneOffMembers.Add(GenerateCachedEntryIDs(cont));
        }


        dList.ExtendedProperties.Add(new ExtendedProperty()
        {
            PropertyPath = MapiPropertyDefinitions.DisplayNameTag,
            Value = StringUtil.GetTagOrMd5(name)
        });

        dList.ExtendedProperties.Add(new ExtendedProperty()
        {
            PropertyPath = MapiPropertyDefinitions.PropertyId32851,
            Value = StringUtil.GetTagOrMd5(name)
        });

        dList.ExtendedProperties.Add(new ExtendedProperty()
        {
            PropertyPath = MapiPropertyDefinitions.PropertyId32773,
            Value = StringUtil.GetTagOrMd5(name)
        });

        // An empty contacts list yields an item that has the name properties but no member
        // properties.
        if (kmsExtendedAB.Count > 0)
        {
            dList.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.PropertyId32853, kmsExtendedAB));
            dList.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.PropertyId32852, pidLidDistributionListOneOffMembers));
        }

        return dList;
    }
}
