/*
 * Describes one category as a set of XML attributes in the CategoryList.xsd namespace;
 * MasterCategoryList holds a list of these under its category elements.
 */
using System;
using System.Xml.Serialization;

namespace mireza.Migration.ExchangeWS.Categories
{
    [Serializable]
    [XmlType(Namespace = "CategoryList.xsd")]
    public class Category : IComparable
    {
        /// <summary>
        /// Starts as an empty string, so CompareTo still has a name to compare when none is set.
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; } = string.Empty;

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
        /// Orders categories by Name using culture-sensitive string comparison. The argument must
        /// be a Category, otherwise the cast throws.
        /// </summary>
        public int CompareTo(object other) => Name.CompareTo(((Category)other).Name);
    }
}
