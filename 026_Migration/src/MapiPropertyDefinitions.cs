/*
 * Builds a fixed catalogue of MAPI property descriptors from the Independentsoft.Exchange library
 * as static fields, so other code can name the same property each time it reads or writes items
 * without rebuilding the descriptor. The fields come in five kinds. PropertyTag pairs a numeric
 * tag with a value type. PropertyId pairs a numeric id with one of the library's standard property
 * sets. PropertyName pairs a looked-up name with a standard set. CustomPropertyId and
 * CustomPropertyName take their set as a string, and CustomPropertyName takes its name as a string
 * too. Every field is built once by the type's static initialization and then shared by all
 * callers, with the strings coming from ResourceTextLookup.LookupString at that point.
 */
using System;
using Independentsoft.Exchange;

/// <summary>
/// Has only static fields and no methods, so an instance would carry no state; all use goes through
/// the class name.
/// </summary>
internal sealed class MapiPropertyDefinitions
{
	/// <summary>
	/// This field and the four PropertyId fields after it are not readonly, so any code can swap
	/// the shared object for all later readers. The readonly fields below still hand out one shared
	/// object whose settable Tag, Id, Set or Type a caller could change for everyone.
	/// </summary>
	public static Independentsoft.Exchange.PropertyTag DisplayNameTag = new PropertyTag
	{
		Tag = 12289,
		Type = MapiPropertyType.String
	};

	/// <summary>
	/// A PropertyId is resolved inside its Set. Id 32851 here names a property of
	/// StandardPropertySet.Address and has nothing to do with the same number in another set.
	/// </summary>
	public static PropertyId PropertyId32851 = new PropertyId
	{
		Id = 32851,
		Set = StandardPropertySet.Address,
		Type = MapiPropertyType.String
	};

	public static PropertyId PropertyId32773 = new PropertyId
	{
		Id = 32773,
		Set = StandardPropertySet.Address,
		Type = MapiPropertyType.String
	};

	/// <summary>
	/// This field and PropertyId32852 are declared BinaryArray, an array of binary values. Their
	/// neighbours 32851 and 32773 in the same set are single strings, so the Types must stay
	/// attached to the right ids.
	/// </summary>
	public static PropertyId PropertyId32853 = new PropertyId
	{
		Id = 32853,
		Set = StandardPropertySet.Address,
		Type = MapiPropertyType.BinaryArray
	};

	public static PropertyId PropertyId32852 = new PropertyId
	{
		Id = 32852,
		Set = StandardPropertySet.Address,
		Type = MapiPropertyType.BinaryArray
	};

	/// <summary>
	/// A PropertyTag carries no Set, so its number alone picks the property. Adjacent numbers such
	/// as 3102 and 3103 are separate descriptors, each with its own Type.
	/// </summary>
	public static readonly PropertyTag PropertyTag3102 = new PropertyTag
	{
		Tag = 3102,
		Type = MapiPropertyType.String
	};

	public static readonly PropertyTag PropertyTag3103 = new PropertyTag
	{
		Tag = 3103,
		Type = MapiPropertyType.String
	};

	public static readonly PropertyTag PropertyTag100 = new PropertyTag
	{
		Tag = 100,
		Type = MapiPropertyType.String
	};

	public static readonly PropertyTag PropertyTag101 = new PropertyTag
	{
		Tag = 101,
		Type = MapiPropertyType.String
	};

	/// <summary>
	/// Tags 65 and 66 differ in Type, Binary and String, so swapping them when reading or writing
	/// values would mismatch what is stored.
	/// </summary>
	public static readonly PropertyTag PropertyTag65 = new PropertyTag
	{
		Tag = 65,
		Type = MapiPropertyType.Binary
	};

	public static readonly PropertyTag PropertyTag66 = new PropertyTag
	{
		Tag = 66,
		Type = MapiPropertyType.String
	};

	public static readonly PropertyTag PropertyTag3097 = new PropertyTag
	{
		Tag = 3097,
		Type = MapiPropertyType.Binary
	};

	public static readonly PropertyTag PropertyTag3098 = new PropertyTag
	{
		Tag = 3098,
		Type = MapiPropertyType.String
	};

	/// <summary>
	/// Appointment-set ids in this class range from 33281 to 33370 and are spread among the other
	/// fields. Their Types mix Integer, Boolean, SystemTime, String and Binary, so each Type
	/// belongs to its id.
	/// </summary>
	public static readonly PropertyId PropertyId33303 = new PropertyId
	{
		Set = StandardPropertySet.Appointment,
		Id = 33303,
		Type = MapiPropertyType.Integer
	};

	public static readonly PropertyId PropertyId33321 = new PropertyId
	{
		Set = StandardPropertySet.Appointment,
		Id = 33321,
		Type = MapiPropertyType.Boolean
	};

	public static readonly PropertyId PropertyId33304 = new PropertyId
	{
		Set = StandardPropertySet.Appointment,
		Id = 33304,
		Type = MapiPropertyType.Integer
	};

	/// <summary>
	/// Meeting-set ids here are small numbers: 3, 5, 10, 26, 35 and 38. PropertyId26 and
	/// PropertyTag26 share a number but not a kind, and even their Types differ: 26 is SystemTime
	/// as a Meeting id and String as a tag. PropertyId38 and PropertyTag38 likewise share a number
	/// but are different kinds, so none of these pairs are interchangeable.
	/// </summary>
	public static readonly PropertyId PropertyId38 = new PropertyId
	{
		Set = StandardPropertySet.Meeting,
		Id = 38,
		Type = MapiPropertyType.Integer
	};

	/// <summary>
	/// This is the only StringArray descriptor in the class, so its value is handled as several
	/// strings rather than one.
	/// </summary>
	public static readonly PropertyId PropertyId32995 = new PropertyId
	{
		Set = StandardPropertySet.Address,
		Id = 32995,
		Type = MapiPropertyType.StringArray
	};

	public static readonly PropertyTag PropertyTag3095 = new PropertyTag
	{
		Tag = 3095,
		Type = MapiPropertyType.Boolean
	};

	public static readonly PropertyTag PropertyTag3591 = new PropertyTag
	{
		Tag = 3591,
		Type = MapiPropertyType.Integer
	};

	public static readonly PropertyTag PropertyTag99 = new PropertyTag
	{
		Tag = 99,
		Type = MapiPropertyType.Boolean
	};

	public static readonly PropertyId PropertyId33367 = new PropertyId
	{
		Set = StandardPropertySet.Appointment,
		Id = 33367,
		Type = MapiPropertyType.Boolean
	};

	public static readonly PropertyId PropertyId33281 = new PropertyId
	{
		Set = StandardPropertySet.Appointment,
		Id = 33281,
		Type = MapiPropertyType.Integer
	};

	public static readonly PropertyId PropertyId33282 = new PropertyId
	{
		Set = StandardPropertySet.Appointment,
		Id = 33282,
		Type = MapiPropertyType.SystemTime
	};

	public static readonly PropertyId PropertyId33283 = new PropertyId
	{
		Set = StandardPropertySet.Appointment,
		Id = 33283,
		Type = MapiPropertyType.Integer
	};

	public static readonly PropertyId PropertyId33369 = new PropertyId
	{
		Set = StandardPropertySet.Appointment,
		Id = 33369,
		Type = MapiPropertyType.Integer
	};

	public static readonly PropertyId PropertyId26 = new PropertyId
	{
		Set = StandardPropertySet.Meeting,
		Id = 26,
		Type = MapiPropertyType.SystemTime
	};

	/// <summary>
	/// Tag 12296 is declared SystemTime, as are tags 3590 and 57 further down, so values read
	/// through them are date-time values.
	/// </summary>
	public static readonly PropertyTag PropertyTag12296 = new PropertyTag
	{
		Tag = 12296,
		Type = MapiPropertyType.SystemTime
	};

	public static readonly PropertyId PropertyId33299 = new PropertyId
	{
		Set = StandardPropertySet.Appointment,
		Id = 33299,
		Type = MapiPropertyType.Integer
	};

	public static readonly PropertyId PropertyId33294 = new PropertyId
	{
		Set = StandardPropertySet.Appointment,
		Id = 33294,
		Type = MapiPropertyType.SystemTime
	};

	public static readonly PropertyId PropertyId33293 = new PropertyId
	{
		Set = StandardPropertySet.Appointment,
		Id = 33293,
		Type = MapiPropertyType.SystemTime
	};

	public static readonly PropertyId PropertyId33284 = new PropertyId
	{
		Set = StandardPropertySet.Appointment,
		Id = 33284,
		Type = MapiPropertyType.Integer
	};

	public static readonly PropertyId PropertyId33315 = new PropertyId
	{
		Set = StandardPropertySet.Appointment,
		Id = 33315,
		Type = MapiPropertyType.Boolean
	};

	public static readonly PropertyId PropertyId5 = new PropertyId
	{
		Set = StandardPropertySet.Meeting,
		Id = 5,
		Type = MapiPropertyType.Boolean
	};

	public static readonly PropertyId PropertyId10 = new PropertyId
	{
		Set = StandardPropertySet.Meeting,
		Id = 10,
		Type = MapiPropertyType.Boolean
	};

	/// <summary>
	/// Each Common-set id here (34054, 34068, 34070, 34071) is declared either Boolean or
	/// SystemTime.
	/// </summary>
	public static readonly PropertyId PropertyId34054 = new PropertyId
	{
		Set = StandardPropertySet.Common,
		Id = 34054,
		Type = MapiPropertyType.Boolean
	};

	public static readonly PropertyId PropertyId33370 = new PropertyId
	{
		Set = StandardPropertySet.Appointment,
		Id = 33370,
		Type = MapiPropertyType.Boolean
	};

	public static readonly PropertyId PropertyId33302 = new PropertyId
	{
		Set = StandardPropertySet.Appointment,
		Id = 33302,
		Type = MapiPropertyType.Binary
	};

	public static readonly PropertyId PropertyId34071 = new PropertyId
	{
		Set = StandardPropertySet.Common,
		Id = 34071,
		Type = MapiPropertyType.SystemTime
	};

	public static readonly PropertyId PropertyId34070 = new PropertyId
	{
		Set = StandardPropertySet.Common,
		Id = 34070,
		Type = MapiPropertyType.SystemTime
	};

	public static readonly PropertyTag PropertyTag3590 = new PropertyTag
	{
		Tag = 3590,
		Type = MapiPropertyType.SystemTime
	};

	public static readonly PropertyTag PropertyTag57 = new PropertyTag
	{
		Tag = 57,
		Type = MapiPropertyType.SystemTime
	};

	public static readonly PropertyId PropertyId33301 = new PropertyId
	{
		Set = StandardPropertySet.Appointment,
		Id = 33301,
		Type = MapiPropertyType.Boolean
	};

	public static readonly PropertyId PropertyId33328 = new PropertyId
	{
		Set = StandardPropertySet.Appointment,
		Id = 33328,
		Type = MapiPropertyType.String
	};

	public static readonly PropertyId PropertyId3 = new PropertyId
	{
		Set = StandardPropertySet.Meeting,
		Id = 3,
		Type = MapiPropertyType.Binary
	};

	public static readonly PropertyId PropertyId35 = new PropertyId
	{
		Set = StandardPropertySet.Meeting,
		Id = 35,
		Type = MapiPropertyType.Binary
	};

	public static readonly PropertyTag PropertyTag98 = new PropertyTag
	{
		Tag = 98,
		Type = MapiPropertyType.Integer
	};

	public static readonly PropertyTag PropertyTag23809 = new PropertyTag
	{
		Tag = 23809,
		Type = MapiPropertyType.String
	};

	public static readonly PropertyId PropertyId34068 = new PropertyId
	{
		Set = StandardPropertySet.Common,
		Id = 34068,
		Type = MapiPropertyType.Boolean
	};

	/// <summary>
	/// Both Name and Set are fetched from ResourceTextLookup.LookupString while the type
	/// initializes. If that call throws, the runtime raises a TypeInitializationException and every
	/// field of this class becomes unusable, not only this one. Alpha and Bravo pass the same Set
	/// key, -1681634739, and differ only in their Name key.
	/// </summary>
	public static readonly CustomPropertyName CustomNamedPropertyAlpha = new CustomPropertyName
	{
		Name = ResourceTextLookup.LookupString(-1681618131),
		Set = ResourceTextLookup.LookupString(-1681634739),
		Type = MapiPropertyType.String
	};

	public static readonly CustomPropertyName CustomNamedPropertyBravo = new CustomPropertyName
	{
		Name = ResourceTextLookup.LookupString(-1681618114),
		Set = ResourceTextLookup.LookupString(-1681634739),
		Type = MapiPropertyType.String
	};

	/// <summary>
	/// Charlie is the only descriptor declared MapiPropertyType.Long. It shares its Set key,
	/// -1681634789, with Delta, which is a String.
	/// </summary>
	public static readonly CustomPropertyName CustomNamedPropertyCharlie = new CustomPropertyName
	{
		Name = ResourceTextLookup.LookupString(-1681618161),
		Set = ResourceTextLookup.LookupString(-1681634789),
		Type = MapiPropertyType.Long
	};

	public static readonly CustomPropertyName CustomNamedPropertyDelta = new CustomPropertyName
	{
		Name = ResourceTextLookup.LookupString(-1681617696),
		Set = ResourceTextLookup.LookupString(-1681634789),
		Type = MapiPropertyType.String
	};

	public static readonly PropertyTag PropertyTag3613 = new PropertyTag
	{
		Tag = 3613,
		Type = MapiPropertyType.String
	};

	public static readonly PropertyTag PropertyTag61 = new PropertyTag
	{
		Tag = 61,
		Type = MapiPropertyType.String
	};

	/// <summary>
	/// Every CustomPropertyId in the class passes the same Set key, -1681617684, so they are told
	/// apart only by Id. Their Ids run from 35329 to 35400 with no repeats, so a new entry needs an
	/// unused Id.
	/// </summary>
	public static readonly CustomPropertyId CustomPropertyId35364 = new CustomPropertyId
	{
		Id = 35364,
		Set = ResourceTextLookup.LookupString(-1681617684),
		Type = MapiPropertyType.String
	};

	/// <summary>
	/// Each PropertyName pairs a looked-up name with StandardPropertySet.InternetHeaders. The
	/// five-digit suffix of each field name is the last five digits of its lookup key, for example
	/// 17705 from -1681617705. That suffix follows the key, not the text returned for it.
	/// </summary>
	public static readonly PropertyName NamedPropertyName17705 = new PropertyName
	{
		Name = ResourceTextLookup.LookupString(-1681617705),
		Set = StandardPropertySet.InternetHeaders,
		Type = MapiPropertyType.String
	};

	public static readonly CustomPropertyId CustomPropertyId35351 = new CustomPropertyId
	{
		Id = 35351,
		Set = ResourceTextLookup.LookupString(-1681617684),
		Type = MapiPropertyType.Integer
	};

	public static readonly PropertyName NamedPropertyName17742 = new PropertyName
	{
		Name = ResourceTextLookup.LookupString(-1681617742),
		Set = StandardPropertySet.InternetHeaders,
		Type = MapiPropertyType.String
	};

	/// <summary>
	/// 35351 and 35352 are the only Integer members of this custom set; the others are String apart
	/// from the two Binary ones.
	/// </summary>
	public static readonly CustomPropertyId CustomPropertyId35352 = new CustomPropertyId
	{
		Id = 35352,
		Set = ResourceTextLookup.LookupString(-1681617684),
		Type = MapiPropertyType.Integer
	};

	public static readonly PropertyName NamedPropertyName17777 = new PropertyName
	{
		Name = ResourceTextLookup.LookupString(-1681617777),
		Set = StandardPropertySet.InternetHeaders,
		Type = MapiPropertyType.String
	};

	/// <summary>
	/// 35337 and, further down, 35329 are the Binary members of the custom set; values written
	/// through them must be binary, not text.
	/// </summary>
	public static readonly CustomPropertyId CustomPropertyId35337 = new CustomPropertyId
	{
		Id = 35337,
		Set = ResourceTextLookup.LookupString(-1681617684),
		Type = MapiPropertyType.Binary
	};

	public static readonly CustomPropertyId CustomPropertyId35335 = new CustomPropertyId
	{
		Id = 35335,
		Set = ResourceTextLookup.LookupString(-1681617684),
		Type = MapiPropertyType.String
	};

	public static readonly CustomPropertyId CustomPropertyId35336 = new CustomPropertyId
	{
		Id = 35336,
		Set = ResourceTextLookup.LookupString(-1681617684),
		Type = MapiPropertyType.String
	};

	public static readonly CustomPropertyId CustomPropertyId35348 = new CustomPropertyId
	{
		Id = 35348,
		Set = ResourceTextLookup.LookupString(-1681617684),
		Type = MapiPropertyType.String
	};

	public static readonly PropertyName NamedPropertyName17818 = new PropertyName
	{
		Name = ResourceTextLookup.LookupString(-1681617818),
		Set = StandardPropertySet.InternetHeaders,
		Type = MapiPropertyType.String
	};

	public static readonly CustomPropertyId CustomPropertyId35329 = new CustomPropertyId
	{
		Id = 35329,
		Set = ResourceTextLookup.LookupString(-1681617684),
		Type = MapiPropertyType.Binary
	};

	public static readonly PropertyName NamedPropertyName17855 = new PropertyName
	{
		Name = ResourceTextLookup.LookupString(-1681617855),
		Set = StandardPropertySet.InternetHeaders,
		Type = MapiPropertyType.String
	};

	public static readonly CustomPropertyId CustomPropertyId35330 = new CustomPropertyId
	{
		Id = 35330,
		Set = ResourceTextLookup.LookupString(-1681617684),
		Type = MapiPropertyType.String
	};

	public static readonly PropertyName NamedPropertyName17825 = new PropertyName
	{
		Name = ResourceTextLookup.LookupString(-1681617825),
		Set = StandardPropertySet.InternetHeaders,
		Type = MapiPropertyType.String
	};

	public static readonly CustomPropertyId CustomPropertyId35331 = new CustomPropertyId
	{
		Id = 35331,
		Set = ResourceTextLookup.LookupString(-1681617684),
		Type = MapiPropertyType.String
	};

	public static readonly PropertyName NamedPropertyName17859 = new PropertyName
	{
		Name = ResourceTextLookup.LookupString(-1681617859),
		Set = StandardPropertySet.InternetHeaders,
		Type = MapiPropertyType.String
	};

	public static readonly CustomPropertyId CustomPropertyId35333 = new CustomPropertyId
	{
		Id = 35333,
		Set = ResourceTextLookup.LookupString(-1681617684),
		Type = MapiPropertyType.String
	};

	public static readonly PropertyName NamedPropertyName17894 = new PropertyName
	{
		Name = ResourceTextLookup.LookupString(-1681617894),
		Set = StandardPropertySet.InternetHeaders,
		Type = MapiPropertyType.String
	};

	public static readonly CustomPropertyId CustomPropertyId35400 = new CustomPropertyId
	{
		Id = 35400,
		Set = ResourceTextLookup.LookupString(-1681617684),
		Type = MapiPropertyType.String
	};

	public static readonly PropertyName NamedPropertyName17418 = new PropertyName
	{
		Name = ResourceTextLookup.LookupString(-1681617418),
		Set = StandardPropertySet.InternetHeaders,
		Type = MapiPropertyType.String
	};

	public static readonly CustomPropertyId CustomPropertyId35357 = new CustomPropertyId
	{
		Id = 35357,
		Set = ResourceTextLookup.LookupString(-1681617684),
		Type = MapiPropertyType.String
	};

	public static readonly PropertyName NamedPropertyName17449 = new PropertyName
	{
		Name = ResourceTextLookup.LookupString(-1681617449),
		Set = StandardPropertySet.InternetHeaders,
		Type = MapiPropertyType.String
	};

	public static readonly CustomPropertyId CustomPropertyId35334 = new CustomPropertyId
	{
		Id = 35334,
		Set = ResourceTextLookup.LookupString(-1681617684),
		Type = MapiPropertyType.String
	};

	public static readonly PropertyName NamedPropertyName17485 = new PropertyName
	{
		Name = ResourceTextLookup.LookupString(-1681617485),
		Set = StandardPropertySet.InternetHeaders,
		Type = MapiPropertyType.String
	};

	public static readonly PropertyName NamedPropertyName17522 = new PropertyName
	{
		Name = ResourceTextLookup.LookupString(-1681617522),
		Set = StandardPropertySet.InternetHeaders,
		Type = MapiPropertyType.String
	};

	/// <summary>
	/// The closing tags again carry no Set. 4115, 4095 and 4091 are Binary, 43 is Boolean, 38 and
	/// 54 are Integer, and 26 and 4096 are String.
	/// </summary>
	public static readonly PropertyTag PropertyTag26 = new PropertyTag
	{
		Tag = 26,
		Type = MapiPropertyType.String
	};

	public static readonly PropertyTag PropertyTag38 = new PropertyTag
	{
		Tag = 38,
		Type = MapiPropertyType.Integer
	};

	public static readonly PropertyTag PropertyTag54 = new PropertyTag
	{
		Tag = 54,
		Type = MapiPropertyType.Integer
	};

	public static readonly PropertyTag PropertyTag4115 = new PropertyTag
	{
		Tag = 4115,
		Type = MapiPropertyType.Binary
	};

	public static readonly PropertyTag PropertyTag4096 = new PropertyTag
	{
		Tag = 4096,
		Type = MapiPropertyType.String
	};

	public static readonly PropertyTag PropertyTag43 = new PropertyTag
	{
		Tag = 43,
		Type = MapiPropertyType.Boolean
	};

	public static readonly PropertyTag PropertyTag4095 = new PropertyTag
	{
		Tag = 4095,
		Type = MapiPropertyType.Binary
	};

	/// <summary>
	/// Static initializers run in textual order, and no initializer here reads another field.
	/// Reordering or appending descriptors therefore changes only the order of the LookupString
	/// calls, not any resulting value.
	/// </summary>
	public static readonly PropertyTag PropertyTag4091 = new PropertyTag
	{
		Tag = 4091,
		Type = MapiPropertyType.Binary
	};
}
