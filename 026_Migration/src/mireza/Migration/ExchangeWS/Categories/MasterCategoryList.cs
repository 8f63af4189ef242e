/*
 * Converts a category list to and from Base64-encoded XML rooted at a categories element.
 * LoadFromBase64 and GetBase64 are inverses built on the same XmlSerializer mapping. Default uses
 * GetCategory to build a fresh list of six coloured categories.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using mireza.Migration.Core;

namespace mireza.Migration.ExchangeWS.Categories
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "CategoryList.xsd")]
    [XmlRoot(ElementName = "categories", Namespace = "CategoryList.xsd", IsNullable = false)]
    public class MasterCategoryList
    {
        public MasterCategoryList()
        {
        }

        [XmlElement("category")]
        public List<Category> Categories { get; set; }

        [XmlAttribute("default")]
        public string DefaultCategory { get; set; }

        [XmlAttribute("lastSavedSession")]
        public byte LastSavedSession { get; set; }

        [XmlAttribute("lastSavedTime")]
        public DateTime LastSavedTime { get; set; }

        /// <summary>
        /// Invalid Base64 fails in Convert before any XML is read. Malformed XML fails in
        /// Deserialize.
        /// </summary>
        public static MasterCategoryList LoadFromBase64(string str)
        {
            using (MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(str)))
            {
                memoryStream.Seek(0, SeekOrigin.Begin);
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(MasterCategoryList));
                return (MasterCategoryList)xmlSerializer.Deserialize(memoryStream);
            }
        }

        /// <summary>
        /// The six categories follow orange, yellow, green, blue, purple, red, each flagged for
        /// renaming. Each call creates new GUIDs and timestamps, so two default lists get different
        /// category ids.
        /// </summary>
        public static MasterCategoryList Default() => new MasterCategoryList()
        {
            Categories = new List<Category>()
                {
                    GetCategory(CategoryColor.Orange, ResourceTextLookup.LookupString(-1681627039), true),
                    GetCategory(CategoryColor.Yellow, ResourceTextLookup.LookupString(-1681627019), true),
                    GetCategory(CategoryColor.Green, ResourceTextLookup.LookupString(-1681627062), true),
                    GetCategory(CategoryColor.Blue, ResourceTextLookup.LookupString(-1681627104), true),
                    GetCategory(CategoryColor.Purple, ResourceTextLookup.LookupString(-1681627085), true),
                    GetCategory(CategoryColor.Red, ResourceTextLookup.LookupString(-1681627127), true)
                }
        };

        /// <summary>
        /// Flush is needed before rewinding, so the buffered XML reaches the stream. The text is
        /// then read back and encoded again as UTF-8 before the Base64 step.
        /// </summary>
        public string GetBase64()
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(MasterCategoryList));
            using (Stream stream = new MemoryStream())
            {
                using (XmlTextWriter xmlTextWriter = new XmlTextWriter(stream, Encoding.UTF8))
                {
                    xmlSerializer.Serialize(xmlTextWriter, this);
                    xmlTextWriter.Flush();
                    stream.Seek(0, SeekOrigin.Begin);
                    using (StreamReader streamReader = new StreamReader(stream, Encoding.UTF8))
                    {
                        return Convert.ToBase64String(Encoding.UTF8.GetBytes(streamReader.ReadToEnd()));
                    }
                }
            }
        }

        /// <summary>
        /// All seven last-used times share one UTC instant, and the usage count and session fields
        /// stay 0. A true rename value stores 1, and false stores 0. The colour is stored as its
        /// enum's numeric value.
        /// </summary>
        public static Category GetCategory(CategoryColor color, string name, bool rename)
        {
            DateTime lastTimeUsed = DateTime.UtcNow;
            return new Category()
            {
                Guid = Guid.NewGuid(),
                Color = (byte)color,
                KeyboardShortcut = 0,
                Name = name,
                RenameOnFirstUse = (byte)(rename ? 1 : 0),
                LastTimeUsed = lastTimeUsed,
                LastTimeUsedCalendar = lastTimeUsed,
                LastTimeUsedContacts = lastTimeUsed,
                LastTimeUsedJournal = lastTimeUsed,
                LastTimeUsedMail = lastTimeUsed,
                LastTimeUsedNotes = lastTimeUsed,
                LastTimeUsedTasks = lastTimeUsed
            };
        }
    }
}
