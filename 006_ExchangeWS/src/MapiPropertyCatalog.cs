using Independentsoft.Exchange;

/// <summary>
/// Catalog of the MAPI property definitions used when reading mail, calendar and contact items
/// through Exchange Web Services. Each field pairs an identifier with a MapiPropertyType, and the
/// value read back comes in as that type, so changing a Type changes how the server value is
/// returned.
/// </summary>
internal sealed class MapiPropertyCatalog
{
    #region Code

    #region MAPIProperty

    // Property Tag: 0x3001 Property Name: PR_DISPLAY_NAME
    public static PropertyTag DisplayNameTag = new PropertyTag
    {
        Tag = 0x3001,
        Type = MapiPropertyType.String
    };

    // Property ID: 0x8053 Property Set: PSETID_Address
    public static PropertyId PropertyId32851 = new PropertyId
    {
        Id = 0x8053,
        Set = StandardPropertySet.Address,
        Type = MapiPropertyType.String
    };

    // Property ID: 0x8005 Property Set: PSETID_Address
    public static PropertyId PropertyId32773 = new PropertyId
    {
        Id = 0x8005,
        Set = StandardPropertySet.Address,
        Type = MapiPropertyType.String
    };

    // Property ID: 0x8055 Property Set: PSETID_Address
    public static PropertyId PropertyId32853 = new PropertyId
    {
        Id = 0x8055,
        Set = StandardPropertySet.Address,
        Type = MapiPropertyType.BinaryArray
    };

    // Property ID: 0x8054 Property Set: PSETID_Address
    public static PropertyId PropertyId32852 = new PropertyId
    {
        Id = 0x8054,
        Set = StandardPropertySet.Address,
        Type = MapiPropertyType.BinaryArray
    };

    // Property Tag: 0x0C1E Property Name: PR_SENDER_ADDRTYPE
    public static readonly PropertyTag PropertyTag3102 = new PropertyTag
    {
        Tag = 0x0C1E,
        Type = MapiPropertyType.String
    };

    // Property Tag: 0x0C1F Property Name: PR_SENDER_EMAIL_ADDRESS
    public static readonly PropertyTag PropertyTag3103 = new PropertyTag()
    {
        Tag = 0x0C1F,
        Type = MapiPropertyType.String
    };

    // Property Tag: 0x0064 Property Name: PR_SENT_REPRESENTING_ADDRTYPE
    public static readonly PropertyTag PropertyTag100 = new PropertyTag()
    {
        Tag = 0x0064,
        Type = MapiPropertyType.String
    };

    // Property Tag: 0x0065 Property Name: PR_SENT_REPRESENTING_EMAIL_ADDRESS
    public static readonly PropertyTag PropertyTag101 = new PropertyTag()
    {
        Tag = 0x0065,
        Type = MapiPropertyType.String
    };

    // Property Tag: 0x0041 Property Name: PR_SENT_REPRESENTING_ENTRYID
    public static readonly PropertyTag PropertyTag65 = new PropertyTag
    {
        Tag = 0x0041,
        Type = MapiPropertyType.Binary
    };

    // Property Tag: 0x0042 Property Name: PR_SENT_REPRESENTING_NAME
    public static readonly PropertyTag PropertyTag66 = new PropertyTag
    {
        Tag = 0x0042,
        Type = MapiPropertyType.String
    };

    // Property Tag: 0x0C19 Property Name: PR_SENDER_ENTRYID
    public static readonly PropertyTag PropertyTag3097 = new PropertyTag
    {
        Tag = 0x0C19,
        Type = MapiPropertyType.Binary
    };

    // Property Tag: 0x0C1A Property Name: PR_SENDER_NAME
    public static readonly PropertyTag PropertyTag3098 = new PropertyTag
    {
        Tag = 0x0C1A,
        Type = MapiPropertyType.String
    };

    // Property ID: 0x8217 Property Set: PSETID_Appointment
    public static readonly PropertyId PropertyId33303 = new PropertyId
    {
        Set = StandardPropertySet.Appointment,
        Id = 0x8217,
        Type = MapiPropertyType.Integer
    };

    // Property ID: 0x8229 Property Set: PSETID_Appointment
    public static readonly PropertyId PropertyId33321 = new PropertyId
    {
        Set = StandardPropertySet.Appointment,
        Id = 0x8229,
        Type = MapiPropertyType.Boolean
    };

    // Property ID: 0x8218 Property Set: PSETID_Appointment
    public static readonly PropertyId PropertyId33304 = new PropertyId
    {
        Set = StandardPropertySet.Appointment,
        Id = 0x8218,
        Type = MapiPropertyType.Integer
    };

    // Property ID: 0x0026 Property Set: PSETID_Meeting
    public static readonly PropertyId PropertyId38 = new PropertyId
    {
        Set = StandardPropertySet.Meeting,
        Id = 0x0026,
        Type = MapiPropertyType.Integer
    };

    // Property ID: 0x80E3 Property Set: PSETID_Address
    public static readonly PropertyId PropertyId32995 = new PropertyId
    {
        Set = StandardPropertySet.Address,
        Id = 0x80E3,
        Type = MapiPropertyType.StringArray
    };

    // Property Tag: 0x0C17 Property Name: PR_REPLY_REQUESTED
    public static readonly PropertyTag PropertyTag3095 = new PropertyTag
    {
        Tag = 0x0C17,
        Type = MapiPropertyType.Boolean
    };

    // Property Tag: 0x0E07 Property Name: PR_MESSAGE_FLAGS
    public static readonly PropertyTag PropertyTag3591 = new PropertyTag()
    {
        Tag = 0x0E07,
        Type = MapiPropertyType.Integer
    };

    // Property Tag: 0x0063 Property Name: PR_RESPONSE_REQUESTED
    public static readonly PropertyTag PropertyTag99 = new PropertyTag()
    {
        Tag = 0x0063,
        Type = MapiPropertyType.Boolean
    };

    // Property ID: 0x8257 Property Set: PSETID_Appointment
    public static readonly PropertyId PropertyId33367 = new PropertyId
    {
        Set = StandardPropertySet.Appointment,
        Id = 0x8257,
        Type = MapiPropertyType.Boolean
    };

    // Property ID: 0x8201 Property Set: PSETID_Appointment
    public static readonly PropertyId PropertyId33281 = new PropertyId()
    {
        Set = StandardPropertySet.Appointment,
        Id = 0x8201,
        Type = MapiPropertyType.Integer
    };

    // Property ID: 0x8202 Property Set: PSETID_Appointment
    public static readonly PropertyId PropertyId33282 = new PropertyId()
    {
        Set = StandardPropertySet.Appointment,
        Id = 0x8202,
        Type = MapiPropertyType.SystemTime
    };

    // Property ID: 0x8203 Property Set: PSETID_Appointment
    public static readonly PropertyId PropertyId33283 = new PropertyId()
    {
        Set = StandardPropertySet.Appointment,
        Id = 0x8203,
        Type = MapiPropertyType.Integer
    };

    // Property ID: 0x8259 Property Set: PSETID_Appointment
    public static readonly PropertyId PropertyId33369 = new PropertyId
    {
        Set = StandardPropertySet.Appointment,
        Id = 0x8259,
        Type = MapiPropertyType.Integer
    };

    // Property ID: 0x001A Property Set: PSETID_Meeting
    public static readonly PropertyId PropertyId26 = new PropertyId()
    {
        Set = StandardPropertySet.Meeting,
        Id = 0x001A,
        Type = MapiPropertyType.SystemTime
    };

    // Property Tag: 0x3008 Property Name: PR_LAST_MODIFICATION_TIME
    public static readonly PropertyTag PropertyTag12296 = new PropertyTag()
    {
        Tag = 0x3008,
        Type = MapiPropertyType.SystemTime
    };

    // Property ID: 0x8213 Property Set: PSETID_Appointment
    public static readonly PropertyId PropertyId33299 = new PropertyId()
    {
        Set = StandardPropertySet.Appointment,
        Id = 0x8213,
        Type = MapiPropertyType.Integer
    };

    // Property ID: 0x820E Property Set: PSETID_Appointment
    public static readonly PropertyId PropertyId33294 = new PropertyId()
    {
        Set = StandardPropertySet.Appointment,
        Id = 0x820E,
        Type = MapiPropertyType.SystemTime
    };

    // Property ID: 0x820D Property Set: PSETID_Appointment
    public static readonly PropertyId PropertyId33293 = new PropertyId()
    {
        Set = StandardPropertySet.Appointment,
        Id = 0x820D,
        Type = MapiPropertyType.SystemTime
    };

    // Property ID: 0x8204 Property Set: PSETID_Appointment
    public static readonly PropertyId PropertyId33284 = new PropertyId()
    {
        Set = StandardPropertySet.Appointment,
        Id = 0x8204,
        Type = MapiPropertyType.Integer
    };

    // Property ID: 0x8223 Property Set: PSETID_Appointment
    public static readonly PropertyId PropertyId33315 = new PropertyId
    {
        Set = StandardPropertySet.Appointment,
        Id = 0x8223,
        Type = MapiPropertyType.Boolean
    };

    // Property ID: 0x0005 Property Set: PSETID_Meeting
    public static readonly PropertyId PropertyId5 = new PropertyId()
    {
        Set = StandardPropertySet.Meeting,
        Id = 0x0005,
        Type = MapiPropertyType.Boolean
    };

    // Property ID: 0x000A Property Set: PSETID_Meeting
    public static readonly PropertyId PropertyId10 = new PropertyId()
    {
        Set = StandardPropertySet.Meeting,
        Id = 0x000A,
        Type = MapiPropertyType.Boolean
    };

    // Property ID: 0x8506 Property Set: PSETID_Common
    public static readonly PropertyId PropertyId34054 = new PropertyId()
    {
        Set = StandardPropertySet.Common,
        Id = 0x8506,
        Type = MapiPropertyType.Boolean
    };

    // Property ID: 0x825A Property Set: PSETID_Appointment
    public static readonly PropertyId PropertyId33370 = new PropertyId
    {
        Set = StandardPropertySet.Appointment,
        Id = 0x825A,
        Type = MapiPropertyType.Boolean
    };

    // Property ID: 0x8216 Property Set: PSETID_Appointment
    public static readonly PropertyId PropertyId33302 = new PropertyId
    {
        Set = StandardPropertySet.Appointment,
        Id = 0x8216,
        Type = MapiPropertyType.Binary
    };

    // Property ID: 0x8517 Property Set: PSETID_Common
    public static readonly PropertyId PropertyId34071 = new PropertyId()
    {
        Set = StandardPropertySet.Common,
        Id = 0x8517,
        Type = MapiPropertyType.SystemTime
    };

    // Property ID: 0x8516 Property Set: PSETID_Common
    public static readonly PropertyId PropertyId34070 = new PropertyId()
    {
        Set = StandardPropertySet.Common,
        Id = 0x8516,
        Type = MapiPropertyType.SystemTime
    };

    // Property Tag: 0x0E06 Property Name: PR_MESSAGE_DELIVERY_TIME
    public static readonly PropertyTag PropertyTag3590 = new PropertyTag()
    {
        Tag = 0x0E06,
        Type = MapiPropertyType.SystemTime
    };

    // Property Tag: 0x0039 Property Name: PR_CLIENT_SUBMIT_TIME
    public static readonly PropertyTag PropertyTag57 = new PropertyTag()
    {
        Tag = 0x0039,
        Type = MapiPropertyType.SystemTime
    };

    // Property ID: 0x8215 Property Set: PSETID_Appointment
    public static readonly PropertyId PropertyId33301 = new PropertyId
    {
        Set = StandardPropertySet.Appointment,
        Id = 0x8215,
        Type = MapiPropertyType.Boolean
    };

    // Property ID: 0x8230 Property Set: PSETID_Appointment
    public static readonly PropertyId PropertyId33328 = new PropertyId()
    {
        Set = StandardPropertySet.Appointment,
        Id = 0x8230,
        Type = MapiPropertyType.String
    };

    // Property ID: 0x0003 Property Set: PSETID_Meeting
    public static readonly PropertyId PropertyId3 = new PropertyId()
    {
        Set = StandardPropertySet.Meeting,
        Id = 0x0003,
        Type = MapiPropertyType.Binary
    };

    // Property ID: 0x0023 Property Set: PSETID_Meeting
    public static readonly PropertyId PropertyId35 = new PropertyId()
    {
        Set = StandardPropertySet.Meeting,
        Id = 0x0023,
        Type = MapiPropertyType.Binary
    };

    // Property Tag: 0x0062
    public static readonly PropertyTag PropertyTag98 = new PropertyTag()
    {
        Tag = 0x0062,
        Type = MapiPropertyType.Integer
    };

    // Property Tag: 0x5D01 Property Name: PR_SENDER_SMTP_ADDRESS
    public static readonly PropertyTag PropertyTag23809 = new PropertyTag()
    {
        Tag = 0x5D01,
        Type = MapiPropertyType.String
    };

    // Property ID: 0x8514 Property Set: PSETID_Common
    public static readonly PropertyId PropertyId34068 = new PropertyId
    {
        Set = StandardPropertySet.Common,
        Id = 0x8514,
        Type = MapiPropertyType.Boolean
    };

    /// <summary>
    /// Custom named properties are addressed by name plus property set rather than by numeric id,
    /// so the Name string must match the stored name exactly, including case.
    /// </summary>
    public static readonly CustomPropertyName CustomPropertyName1 = new CustomPropertyName
    {
        Name = "PidNameSentRepresentingAddrTypeProp",
        Set = "PS_MAPI",
        Type = MapiPropertyType.String
    };

    /// <summary>
    /// Pairs with CustomPropertyName1 under the same PS_MAPI set and String type, so both
    /// sent-representing values are read the same way.
    /// </summary>
    public static readonly CustomPropertyName CustomPropertyName2 = new CustomPropertyName
    {
        Name = "PidNameSentRepresentingEmailAddrProp",
        Set = "PS_MAPI",
        Type = MapiPropertyType.String
    };

    /// <summary>
    /// The set here is written as a GUID string rather than as a StandardPropertySet member. Like
    /// the other custom names, this one is typed String.
    /// </summary>
    public static readonly CustomPropertyName CustomPropertyName3 = new CustomPropertyName()
    {
        Name = "X-MS-Exchange-Organization-AuthAuthority",
        Set = "00020386-0000-0000-C000-000000000046",
        Type = MapiPropertyType.String
    };

    /// <summary>
    /// Shares the GUID set with CustomPropertyName3 and is also typed String. Two properties in one set
    /// can still have different types.
    /// </summary>
    public static readonly CustomPropertyName CustomPropertyName4 = new CustomPropertyName()
    {
        Name = "X-MS-Exchange-Organization-AuthAs",
        Set = "00020386-0000-0000-C000-000000000046",
        Type = MapiPropertyType.String
    };

    // Property Tag: 0x0E1D Property Name: PR_NORMALIZED_SUBJECT
    public static readonly PropertyTag PropertyTag3613 = new PropertyTag()
    {
        Tag = 0x0E1D,
        Type = MapiPropertyType.String
    };

    // Property Tag: 0x003D Property Name: PR_SUBJECT_PREFIX
    public static readonly PropertyTag PropertyTag61 = new PropertyTag()
    {
        Tag = 0x003D,
        Type = MapiPropertyType.String
    };

    // Property ID: 0x8A24
    public static readonly CustomPropertyId CustomPropertyId1 = new CustomPropertyId
    {
        Id = 0x8A24,
        Set = "PS_COMMON",
        Type = MapiPropertyType.String
    };

    /// <summary>
    /// Named properties in the InternetHeaders standard set are matched by string name. Each of
    /// these is placed next to the PS_COMMON custom id declared just after it.
    /// </summary>
    public static readonly PropertyName NamedProperty1 = new PropertyName
    {
        Name = "PidTagAttachmentMHTMLProps",
        Set = StandardPropertySet.InternetHeaders,
        Type = MapiPropertyType.String
    };

    // Property ID: 0x8A17
    public static readonly CustomPropertyId CustomPropertyId2 = new CustomPropertyId
    {
        Id = 0x8A17,
        Set = "PS_COMMON",
        Type = MapiPropertyType.Integer
    };

    /// <summary>
    /// Typed String like the other InternetHeaders names. Its PS_COMMON neighbour CustomPropertyId2
    /// is typed Integer, so the two entries are not interchangeable.
    /// </summary>
    public static readonly PropertyName NamedProperty2 = new PropertyName
    {
        Name = "PidTagAttachmentMHTMLURL",
        Set = StandardPropertySet.InternetHeaders,
        Type = MapiPropertyType.String
    };

    // Property ID: 0x8A18
    public static readonly CustomPropertyId CustomPropertyId3 = new CustomPropertyId
    {
        Id = 0x8A18,
        Set = "PS_COMMON",
        Type = MapiPropertyType.Integer
    };

    /// <summary>
    /// InternetHeaders name typed String. The PS_COMMON id that follows it, CustomPropertyId4, is
    /// Binary.
    /// </summary>
    public static readonly PropertyName NamedProperty3 = new PropertyName()
    {
        Name = "PidTagMHTMLMessageId",
        Set = StandardPropertySet.InternetHeaders,
        Type = MapiPropertyType.String
    };

    // Property ID: 0x8A09
    public static readonly CustomPropertyId CustomPropertyId4 = new CustomPropertyId
    {
        Set = "PS_COMMON",
        Id = 0x8A09,
        Type = MapiPropertyType.Binary
    };

    // Property ID: 0x8A07
    public static readonly CustomPropertyId CustomPropertyId5 = new CustomPropertyId
    {
        Set = "PS_COMMON",
        Id = 0x8A07,
        Type = MapiPropertyType.String
    };

    // Property ID: 0x8A08
    public static readonly CustomPropertyId CustomPropertyId6 = new CustomPropertyId
    {
        Set = "PS_COMMON",
        Id = 0x8A08,
        Type = MapiPropertyType.String
    };

    // Property ID: 0x8A14
    public static readonly CustomPropertyId CustomPropertyId7 = new CustomPropertyId
    {
        Set = "PS_COMMON",
        Id = 0x8A14,
        Type = MapiPropertyType.String
    };

    /// <summary>
    /// InternetHeaders name typed String. It is followed by the Binary PS_COMMON id 0x8A01.
    /// </summary>
    public static readonly PropertyName NamedProperty4 = new PropertyName
    {
        Name = "PidNameAppointmentSubject",
        Set = StandardPropertySet.InternetHeaders,
        Type = MapiPropertyType.String
    };

    // Property ID: 0x8A01
    public static readonly CustomPropertyId CustomPropertyId8 = new CustomPropertyId
    {
        Set = "PS_COMMON",
        Id = 0x8A01,
        Type = MapiPropertyType.Binary
    };

    /// <summary>
    /// InternetHeaders name followed by the String PS_COMMON id 0x8A02.
    /// </summary>
    public static readonly PropertyName NamedProperty5 = new PropertyName
    {
        Name = "PidNameAppointmentLocation",
        Set = StandardPropertySet.InternetHeaders,
        Type = MapiPropertyType.String
    };

    // Property ID: 0x8A02
    public static readonly CustomPropertyId CustomPropertyId9 = new CustomPropertyId
    {
        Set = "PS_COMMON",
        Id = 0x8A02,
        Type = MapiPropertyType.String
    };

    /// <summary>
    /// InternetHeaders name followed by the String PS_COMMON id 0x8A03.
    /// </summary>
    public static readonly PropertyName NamedProperty6 = new PropertyName
    {
        Name = "PidNameTimeZoneDescription",
        Set = StandardPropertySet.InternetHeaders,
        Type = MapiPropertyType.String
    };

    // Property ID: 0x8A03
    public static readonly CustomPropertyId CustomPropertyId10 = new CustomPropertyId
    {
        Set = "PS_COMMON",
        Id = 0x8A03,
        Type = MapiPropertyType.String
    };

    /// <summary>
    /// InternetHeaders name followed by the String PS_COMMON id 0x8A05.
    /// </summary>
    public static readonly PropertyName NamedProperty7 = new PropertyName
    {
        Name = "PidNameMapiAppointmentState",
        Set = StandardPropertySet.InternetHeaders,
        Type = MapiPropertyType.String
    };

    // Property ID: 0x8A05
    public static readonly CustomPropertyId CustomPropertyId11 = new CustomPropertyId
    {
        Set = "PS_COMMON",
        Id = 0x8A05,
        Type = MapiPropertyType.String
    };

    /// <summary>
    /// InternetHeaders name followed by the String PS_COMMON id 0x8A48.
    /// </summary>
    public static readonly PropertyName NamedProperty8 = new PropertyName
    {
        Name = "PidNameTimeZoneRule",
        Set = StandardPropertySet.InternetHeaders,
        Type = MapiPropertyType.String
    };

    // Property ID: 0x8A48
    public static readonly CustomPropertyId CustomPropertyId12 = new CustomPropertyId
    {
        Set = "PS_COMMON",
        Id = 0x8A48,
        Type = MapiPropertyType.String
    };

    /// <summary>
    /// InternetHeaders name followed by the String PS_COMMON id 0x8A1D.
    /// </summary>
    public static readonly PropertyName NamedProperty9 = new PropertyName
    {
        Name = "PidNameTimeZoneStruct",
        Set = StandardPropertySet.InternetHeaders,
        Type = MapiPropertyType.String
    };

    // Property ID: 0x8A1D
    public static readonly CustomPropertyId CustomPropertyId13 = new CustomPropertyId
    {
        Set = "PS_COMMON",
        Id = 0x8A1D,
        Type = MapiPropertyType.String
    };

    /// <summary>
    /// Typed String here, even though the name reads like a flag. Values read through it come back
    /// as strings, not booleans.
    /// </summary>
    public static readonly PropertyName NamedProperty10 = new PropertyName
    {
        Name = "PidNameIsException",
        Set = StandardPropertySet.InternetHeaders,
        Type = MapiPropertyType.String
    };

    // Property ID: 0x8A06
    public static readonly CustomPropertyId CustomPropertyId14 = new CustomPropertyId
    {
        Set = "PS_COMMON",
        Id = 0x8A06,
        Type = MapiPropertyType.String
    };

    /// <summary>
    /// There is no PS_COMMON id declared alongside this name.
    /// </summary>
    public static readonly PropertyName NamedProperty11 = new PropertyName
    {
        Name = "PidNameCleanGlobalObjectId",
        Set = StandardPropertySet.InternetHeaders,
        Type = MapiPropertyType.String
    };

    /// <summary>
    /// Last of the InternetHeaders string names. There is no PS_COMMON id declared alongside it.
    /// </summary>
    public static readonly PropertyName NamedProperty12 = new PropertyName
    {
        Name = "PidNameCommonStart",
        Set = StandardPropertySet.InternetHeaders,
        Type = MapiPropertyType.String
    };

    // Property Tag: 0x001A Property Name: PR_MESSAGE_CLASS
    public static readonly PropertyTag PropertyTag26 = new PropertyTag()
    {
        Tag = 0x001A,
        Type = MapiPropertyType.String
    };

    // Property Tag: 0x0026 Property Name: PR_PRIORITY
    public static readonly PropertyTag PropertyTag38 = new PropertyTag
    {
        Tag = 0x0026,
        Type = MapiPropertyType.Integer
    };

    // Property Tag: 0x0036 Property Name: PR_SENSITIVITY
    public static readonly PropertyTag PropertyTag54 = new PropertyTag()
    {
        Tag = 0x0036,
        Type = MapiPropertyType.Integer
    };

    // Property Tag: 0x1013 Property Name: PR_HTML
    public static readonly PropertyTag PropertyTag4115 = new PropertyTag()
    {
        Tag = 0x1013,
        Type = MapiPropertyType.Binary
    };

    // Property Tag: 0x1000 Property Name: PR_BODY
    public static readonly PropertyTag PropertyTag4096 = new PropertyTag()
    {
        Tag = 0x1000,
        Type = MapiPropertyType.String
    };

    // Property Tag: 0x002B Property Name: PR_RECIPIENT_REASSIGNMENT_PROHIBITED
    public static readonly PropertyTag PropertyTag43 = new PropertyTag()
    {
        Tag = 0x002B,
        Type = MapiPropertyType.Boolean
    };

    // Property Tag: 0x0FFF Property Name: PR_ENTRYID
    public static readonly PropertyTag PropertyTag4095 = new PropertyTag()
    {
        Tag = 0x0FFF,
        Type = MapiPropertyType.Binary
    };

    // Property Tag: 0x0FFB Property Name: PR_STORE_ENTRYID
    public static readonly PropertyTag PropertyTag4091 = new PropertyTag()
    {
        Tag = 0x0FFB,
        Type = MapiPropertyType.Binary
    };
    #endregion

    #endregion
}
