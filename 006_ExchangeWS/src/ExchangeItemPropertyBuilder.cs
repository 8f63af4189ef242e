/*
 * Builds the binary extended properties that link distribution-list members to a list item. For
 * each member it derives two base64 values. One is a member entry id wrapped around the member's
 * own EntryId; the other is a one-off entry id assembled from its name and address. The values go
 * into two parallel lists in member order. BuildExtendedProperties returns just that pair.
 * CreateImportItem also creates the list item, choosing its type by import platform, and attaches
 * name properties plus the same pair.
 */
using System;
using System.Collections.Generic;
using NLog;
using mireza.Common;
using mireza.Migration.Core;
using Independentsoft.Exchange;

internal sealed class ExchangeItemPropertyBuilder
{
	private static Logger logger = LogManager.GetLogger(StringTable.xp(1968672081));

	/// <summary>
	/// Decodes the member's base64 EntryId to hex, puts the prefix in front of it, and re-encodes
	/// the joined hex as base64. EntryId must be valid base64 or Convert.FromBase64String throws.
	/// </summary>
	private static string BuildMemberEntryId(Item item, int memberKind)
	{
		logger.Debug(string.Format(StringTable.xp(1968671926), item.EntryId));
		string prefix = StringTable.xp(1968671875) + GetEntryIdPrefix(item, memberKind);
		string entryIdHex = StringUtil.ToHexString(Convert.FromBase64String(item.EntryId));
		return Convert.ToBase64String(StringUtil.HexStringToByteArray(prefix + entryIdHex));
	}

	/// <summary>
	/// Contacts choose a prefix by memberKind (2, 3, or any other value), distribution lists have a
	/// single prefix, and every other item type shares the contacts' default. Callers in this class
	/// always pass 1.
	/// </summary>
	private static string GetEntryIdPrefix(Item item, int memberKind)
	{
		if (item is Contact)
		{
			if (memberKind == 2)
			{
				return StringTable.xp(1968671954);
			}
			if (memberKind == 3)
			{
				return StringTable.xp(1968671963);
			}
			return StringTable.xp(1968671948);
		}
		if (item is DistributionList)
		{
			return StringTable.xp(1968671797);
		}
		return StringTable.xp(1968671948);
	}

	/// <summary>
	/// For a contact the hex holds fixed markers, the FileAs name and the first email address, each
	/// text converted by StringUtil.ConvertToHex. An empty FileAs is replaced by a table string and
	/// an empty address by an empty string. Distribution lists use DisplayName and a fixed table
	/// string instead.
	/// </summary>
	private static string BuildOneOffEntryId(Item item)
	{
		string flags = StringTable.xp(1968671806);
		string entryHex = null;
		Contact contact = item as Contact;
		if (contact != null)
		{
			string fileAs = contact.FileAs;
			string emailAddress = contact.Email1Address;
			logger.Debug(string.Format(StringTable.xp(1968671777), item.EntryId, fileAs, emailAddress));
			entryHex = string.Format(StringTable.xp(1968671817), new object[]
			{
				StringTable.xp(1968672685),
				flags,
				StringUtil.ConvertToHex(string.IsNullOrEmpty(fileAs) ? StringTable.xp(1968672740) : fileAs, 4),
				StringUtil.ConvertToHex(StringTable.xp(1968672746), 4),
				StringUtil.ConvertToHex(string.IsNullOrEmpty(emailAddress) ? string.Empty : emailAddress, 4)
			});
		}
		else if (item is DistributionList)
		{
			logger.Debug(string.Format(StringTable.xp(1968672733), item.EntryId));
			entryHex = string.Format(StringTable.xp(1968672525), new object[]
			{
				StringTable.xp(1968672685),
				flags,
				StringUtil.ConvertToHex(string.IsNullOrEmpty(item.DisplayName) ? StringTable.xp(1968672740) : item.DisplayName, 4),
				StringUtil.ConvertToHex(StringTable.xp(1968672635), 4)
			});
		}
		return Convert.ToBase64String(StringUtil.HexStringToByteArray(entryHex));
	}

	public static List<Property> BuildExtendedProperties(List<Item> members)
	{
		List<Property> properties = new List<Property>();
		List<string> memberIds = new List<string>();
		List<string> oneOffIds = new List<string>();
		foreach (Item member in members)
		{
			memberIds.Add(BuildMemberEntryId(member, 1));
			oneOffIds.Add(BuildOneOffEntryId(member));
		}
		// Both properties are added only when there is at least one member, so an empty member
		// list yields an empty result rather than empty-valued properties.
		if (memberIds.Count > 0)
		{
			properties.Add(new ExtendedProperty(MapiPropertyDefinitions.PropertyId32853, memberIds));
			properties.Add(new ExtendedProperty(MapiPropertyDefinitions.PropertyId32852, oneOffIds));
		}
		return properties;
	}

	public static Item CreateImportItem(string name, List<Item> members, MigrationPlatformImport platform)
	{
		Item item = null;
		// Platforms newer than Exchange 2007 get a real DistributionList, while Exchange 2007 gets
		// a Message with a set item class.
		if (PlatformVersionHelper.IsExchangeWSImportVersionNewerThan2007(platform))
		{
			item = new DistributionList();
		}
		else if (platform == MigrationPlatformImport.Exchange2007)
		{
			Message message = new Message();
			message.ItemClass = StringTable.xp(1968676425);
			item = message;
		}
		item.Subject = name;
		item.Body = new Body(name, BodyType.Text);

		List<string> memberIds = new List<string>();
		List<string> oneOffIds = new List<string>();
		foreach (Item member in members)
		{
			memberIds.Add(BuildMemberEntryId(member, 1));
			oneOffIds.Add(BuildOneOffEntryId(member));
		}

		item.ExtendedProperties.Add(new ExtendedProperty { PropertyPath = MapiPropertyDefinitions.DisplayNameTag, Value = StringUtil.GetTagOrMd5(name) });
		item.ExtendedProperties.Add(new ExtendedProperty { PropertyPath = MapiPropertyDefinitions.PropertyId32851, Value = StringUtil.GetTagOrMd5(name) });
		item.ExtendedProperties.Add(new ExtendedProperty { PropertyPath = MapiPropertyDefinitions.PropertyId32773, Value = StringUtil.GetTagOrMd5(name) });
		// The two member lists are index-aligned: entry n of each describes members[n].
		if (memberIds.Count > 0)
		{
			item.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.PropertyId32853, memberIds));
			item.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.PropertyId32852, oneOffIds));
		}
		return item;
	}
}
