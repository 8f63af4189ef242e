/*
 * Models a category list as XML in the CategoryList.xsd namespace and moves it to and from Base64
 * text. Category holds one entry's name, color, shortcut, usage counters and last-used times as
 * XML attributes, and orders by name. MasterCategoryList is the categories root element.
 * LoadFromBase64 decodes and deserializes, and GetBase64 serializes to UTF-8 XML and encodes the
 * result. Default and GetCategory build a fresh list of six color-named categories.
 */
using mireza.Migration.Core;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace mireza.Migration.ExchangeWS.Categories
{
    /// <summary>
    /// One category entry; every property is written as an attribute on a category element.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "CategoryList.xsd")]
    public class Category : IComparable
    {
        [XmlAttribute("name")]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Stored as a byte; GetCategory fills it by casting a CategoryColor value.
        /// </summary>
        [XmlAttribute("color")]
        public byte Color { get; set; }

        [XmlAttribute("keyboardShortcut")]
        public byte KeyboardShortcut { get; set; }

        [XmlAttribute("usageCount")]
        public byte UsageCount { get; set; }

        [XmlAttribute("lastTimeUsedNotes")]
        public DateTime LastTimeUsedNotes { get; set; }

        [XmlAttribute("lastTimeUsedJournal")]
        public DateTime LastTimeUsedJournal { get; set; }

        [XmlAttribute("lastTimeUsedContacts")]
        public DateTime LastTimeUsedContacts { get; set; }

        [XmlAttribute("lastTimeUsedTasks")]
        public DateTime LastTimeUsedTasks { get; set; }

        [XmlAttribute("lastTimeUsedCalendar")]
        public DateTime LastTimeUsedCalendar { get; set; }

        [XmlAttribute("lastTimeUsedMail")]
        public DateTime LastTimeUsedMail { get; set; }

        [XmlAttribute("lastTimeUsed")]
        public DateTime LastTimeUsed { get; set; }

        [XmlAttribute("lastSessionUsed")]
        public byte LastSessionUsed { get; set; }

        [XmlAttribute("guid")]
        public Guid Guid { get; set; }

        [XmlAttribute("renameOnFirstUse")]
        public byte RenameOnFirstUse { get; set; }

        /// <summary>
        /// Orders by Name using the culture-sensitive string comparison. If other is not a Category
        /// the cast throws InvalidCastException, and if it is null a NullReferenceException is
        /// thrown.
        /// </summary>
        public int CompareTo(object other)
        {
            return Name.CompareTo(((Category)other).Name);
        }
    }

    [Serializable]
    [XmlRoot(ElementName = "categories", Namespace = "CategoryList.xsd", IsNullable = false)]
    [XmlType(AnonymousType = true, Namespace = "CategoryList.xsd")]
    public class MasterCategoryList
    {
        /// <summary>
        /// The public parameterless constructor lets XmlSerializer create the instance during
        /// deserialization.
        /// </summary>
        public MasterCategoryList()
        {

        }

        /// <summary>
        /// Serialized as repeated category elements directly under the root, with no wrapping list
        /// element; it stays null unless set or deserialized.
        /// </summary>
        [XmlElement("category")]
        public List<Category> Categories { get; set; }

        [XmlAttribute("default")]
        public string DefaultCategory { get; set; }

        [XmlAttribute("lastSavedSession")]
        public byte LastSavedSession { get; set; }

        [XmlAttribute("lastSavedTime")]
        public DateTime LastSavedTime { get; set; }

        /// <summary>
        /// Reverses GetBase64: the string is Base64-decoded to bytes and parsed as XML. Malformed
        /// Base64 throws FormatException, and XML that does not match the root throws
        /// InvalidOperationException.
        /// </summary>
        public static MasterCategoryList LoadFromBase64(string str)
        {
            using (var ms = new MemoryStream(Convert.FromBase64String(str)))
            {
                ms.Seek(0, SeekOrigin.Begin);
                var ser = new XmlSerializer(typeof(MasterCategoryList));
                return (MasterCategoryList)ser.Deserialize(ms);
            }
        }

        /// <summary>
        /// Builds six categories named after their colors, each marked for renaming on first use.
        /// List-level attributes keep their defaults, so DefaultCategory is null and LastSavedTime
        /// is DateTime.MinValue.
        /// </summary>
        public static MasterCategoryList Default()
        {
            return new MasterCategoryList
            {
                Categories = new List<Category> {
                    GetCategory(CategoryColor.MistyRose, nameof(CategoryColor.MistyRose), true),
                    GetCategory(CategoryColor.SeaGreen, nameof(CategoryColor.SeaGreen), true),
                    GetCategory(CategoryColor.SlateBlue, nameof(CategoryColor.SlateBlue), true),
                    GetCategory(CategoryColor.Red, nameof(CategoryColor.Red), true),
                    GetCategory(CategoryColor.Purple, nameof(CategoryColor.Purple), true),
                    GetCategory(CategoryColor.SaddleBrown, nameof(CategoryColor.SaddleBrown), true)
                }
            };
        }

        public string GetBase64()
        {
            using (var itemAttchment = new StringWriter(new StringBuilder()))
            {
                var ser = new XmlSerializer(typeof(MasterCategoryList));

                using (Stream mem = new MemoryStream())
                using (XmlWriter itemWriter = new XmlTextWriter(mem, UTF8Encoding.UTF8))
                {
                    ser.Serialize(itemWriter, this);
                    // Flush pushes the buffered XML into the stream before it is rewound and read;
                    // without it the reader could see only part of the document.
                    itemWriter.Flush();

                    mem.Seek(0, SeekOrigin.Begin);
                    using (StreamReader reader = new StreamReader(mem, UTF8Encoding.UTF8))
                    {
                        // The XML is read back as text and re-encoded as UTF-8 before Base64
                        // encoding, so LoadFromBase64 on the result parses the same document.
                        return Convert.ToBase64String(Encoding.UTF8.GetBytes(reader.ReadToEnd()));
                    }
                }
            }
        }

        /// <summary>
        /// Each call creates a new Guid, so two categories with the same name still differ. All
        /// seven last-used times share one UTC timestamp, and UsageCount and LastSessionUsed stay
        /// 0. For example, rename true gives RenameOnFirstUse 1.
        /// </summary>
        public static Category GetCategory(CategoryColor color, string name, bool rename)
        {
            var now = DateTime.UtcNow;

            return new Category
            {
                Guid = Guid.NewGuid(),
                Color = (byte)color,
                KeyboardShortcut = 0,
                Name = name,
                RenameOnFirstUse = (byte)(rename ? 1 : 0),
                LastTimeUsed = now,
                LastTimeUsedCalendar = now,
                LastTimeUsedContacts = now,
                LastTimeUsedJournal = now,
                LastTimeUsedMail = now,
                LastTimeUsedNotes = now,
                LastTimeUsedTasks = now
            };
        }
    }
}
