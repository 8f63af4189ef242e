/*
 * Collects the property-set GUID strings, property names and type names used to describe extended
 * MAPI properties, and builds a default list of named properties from them. GUIDs are kept as
 * strings because ExtendedMapiPropertyName stores its Guid as a string.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace mireza.Common
{
    public static class ExtendedMapiPropertyDefinitions
    {
        /// <summary>
        /// Property-set GUIDs as strings; being const, their values are compiled into every caller
        /// that uses them.
        /// </summary>
        public const string PropertySetSharing = "00062040-0000-0000-C000-000000000046";
        public const string PropertySetArchive = "D0F41A15-9E91-D111-84E6-0000F877D428";
        public const string PropertySetPublicStrings = "00020329-0000-0000-C000-000000000046";
        public const string PropertySetCommon = "00062008-0000-0000-C000-000000000046";
        public const string PropertySetAddress = "00062004-0000-0000-C000-000000000046";
        public const string PropertySetInternetHeaders = "00020386-0000-0000-C000-000000000046";
        public const string PropertySetAppointment = "00062002-0000-0000-C000-000000000046";
        public const string PropertySetMeeting = "6ED8DA90-450B-101B-98DA-00AA003F1305";
        public const string PropertySetTask = "00062003-0000-0000-C000-000000000046";
        public const string PropertySetUnifiedMessaging = "4442858E-A9E3-4E80-B900-317A210CC15B";
        public const string PropertySetCalendarAssistent = "11000E07-B51B-40D6-AF21-CAA85EDAB1D0";
        /// <summary>
        /// This set is named by a word instead of a GUID string, unlike the constants above.
        /// </summary>
        public const string DistinguishedPropertySetPublicStrings = "PublicStrings";
        /// <summary>
        /// Property names and type names are static readonly rather than const, so they cannot be
        /// used as switch case labels or attribute arguments.
        /// </summary>
        public static readonly string S1ExShortcut = "ExShortcut";
        public static readonly string S1ExMD5 = "ExMD5";
        public static readonly string EvSavesetId = "Saveset ID";
        public static readonly string EvArchiveId = "Archive ID";
        public static readonly string EasSavesetId = "PR_MSGID2";
        /// <summary>
        /// These type names are what ExtendedMapiPropertyName.Type holds; it is a plain string
        /// field, so text outside this list is not rejected.
        /// </summary>
        public static readonly string TypeString = "String";
        public static readonly string TypeBool = "Boolean";
        public static readonly string TypeDateTime = "DateTime";
        public static readonly string TypeFloat = "Float";
        public static readonly string TypeDouble = "Double";
        public static readonly string TypeShort = "Short";
        public static readonly string TypeInteger = "Integer";
        public static readonly string TypeLong = "Long";

        /// <summary>
        /// A new list is built on each call, so a caller can change it without affecting other
        /// callers. Both archive-set entries and ExMD5 are String, ExShortcut is the one Integer
        /// entry, and PR_MSGID2 is named in the public-strings set.
        /// </summary>
        public static List<ExtendedMapiPropertyName> GetDefaultExtendedMapiPropertyNames()
        {
            return new List<ExtendedMapiPropertyName>
            {
                new ExtendedMapiPropertyName { Name = EvArchiveId, Guid = PropertySetArchive, Type = TypeString },
                new ExtendedMapiPropertyName { Name = EvSavesetId, Guid = PropertySetArchive, Type = TypeString },
                new ExtendedMapiPropertyName { Name = S1ExMD5, Guid = PropertySetPublicStrings, Type = TypeString },
                new ExtendedMapiPropertyName
                {
                    Name = S1ExShortcut,
                    Guid = PropertySetPublicStrings,
                    Type = TypeInteger
                },
                new ExtendedMapiPropertyName { Name = EasSavesetId, Guid = PropertySetPublicStrings, Type = TypeString }
            };
        }
    }
}
