/*
 * Turns exported vCard text into contact and group records and passes each one to the injected
 * contact processor. ProcessVCF cuts the lines into cards at exact BEGIN:VCARD and END:VCARD
 * markers. ProcessCard maps each card's key/value lines onto an InternalContact through private
 * helpers. A card marked as a distribution list is parsed again by ProcessList as a group plus
 * members. Every id gets the user id appended, so contact ids and group member ids built from the
 * same source value match. A card that throws is tracked as a failure and the remaining cards
 * still run.
 */
using Pri.LongPath;
using mireza.Common;
using mireza.Migration.Core;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace mireza.Migration.Oracle.Communications
{
    public partial class VCardProcessor : IVCardProcessor
    {
        /// <summary>
        /// Holds the processor that receives every record, the configuration passed to each new
        /// record, and the user id appended to every id.
        /// </summary>
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private IOracleCommunicationsContactProcessor processor;
        private Configuration configuration;
        private string userId;
        /// <summary>
        /// All three arguments are required; ThrowIf rejects null for each before any field is set.
        /// </summary>
        public VCardProcessor(IOracleCommunicationsContactProcessor processor, Configuration configuration, string userId)
        {
            ThrowIf.Argument.IsNull(processor, nameof(processor));
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userId, nameof(userId));

            this.processor = processor;
            this.configuration = configuration;
            this.userId = userId;
        }

        /// <summary>
        /// A missing file raises a plain Exception before any read; otherwise every line is read
        /// into memory and handed to the list overload.
        /// </summary>
        public void ProcessVCF(string addressbook, string filePath)
        {
            if (!File.Exists(filePath))
            {
                throw new Exception("VCF File not found! Path: " + filePath);
            }

            ProcessVCF(addressbook, File.ReadAllLines(filePath).ToList());
        }

        public void ProcessVCF(string addressbook, List<string> lines)
        {
            Int32 start = 0;
            for (Int32 loopon = 0; loopon < lines.Count(); loopon++)
            {
                //begin delimiter
                if (lines[loopon].Equals("BEGIN:VCARD"))
                {
                    start = loopon;
                }

                //end delimiter
                if (lines[loopon].Equals("END:VCARD"))
                {
                    try
                    {
                        var card = lines.Skip(start).Take(loopon - start);
                        ProcessCard(addressbook, card);
                    }
                    catch (Exception ex)
                    {
                        // The contact is unknown here, so the failure is tracked with null; the
                        // exception is swallowed so later cards are still processed.
                        this.processor.TrackFailure(null, ex);
                        logger.Error(ex, "inner VCardProcesor - Inner ProcessVcf");
                    }
                }
            }
        }

        /// <summary>
        /// Builds one contact from a card. The card is saved only after every line has been read,
        /// and only when an id was found.
        /// </summary>
        private void ProcessCard(string addressbook, IEnumerable<string> card)
        {
            InternalContact current = new InternalContact(this.configuration, this.userId);
            current.AddressBook = addressbook;
            foreach (var line in card)
            {
                if (!line.Contains(":"))
                {
                    continue;
                }
                string[] data = line.Split(new[] { ':' }, 2);
                switch (data[0])
                {
                    case TOKEN_BEGIN:
                        // A BEGIN line whose value is not VCARD_VALUE throws, and the whole card
                        // is dropped by the catch in ProcessVCF.
                        if (data[1].Equals(VCARD_VALUE))
                        {
                            continue;
                        }
                        throw new ArgumentOutOfRangeException(TOKEN_BEGIN, data[1], "Invalid Value");
                    case TOKEN_VERSION:
                    case TOKEN_VERSION1:
                        // Backslashes are removed and the user id appended: value "a\b" with user
                        // "u1" gives "ab@u1".
                        current.Id = data[1]?.Replace("\\", string.Empty) + "@" + this.userId;
                        break;
                    case TOKEN_N:
                        current.DisplayName = data[1];
                        break;
                    case TOKEN_X_MS_OL_DEFAULT_POSTAL_ADDRESS:
                        current.Nickname = data[1];
                        break;
                    case TOKEN_TITLE:
                        current.Title = data[1];
                        break;
                    case TOKEN_PHOTO:
                        VCardProcessor.SetName(current, data[1]);
                        break;
                    case TOKEN_ADR:
                        current.WorkAddress = this.FormatAddress(data[1]);
                        break;
                    case TOKEN_ADR2:
                        current.HomeAddress = this.FormatAddress(data[1]);
                        break;
                    case TOKEN_ADR3:
                        current.OtherAddress = this.FormatAddress(data[1]);
                        break;
                    case TOKEN_EMAIL:
                    case TOKEN_EMAIL1:
                    case TOKEN_EMAIL2:
                    case TOKEN_EMAIL3:
                        // When the key holds an "@", its characters from index 11 on are stored
                        // after the address as "value:mode"; otherwise the address is stored with
                        // an empty mode, as "value:".
                        if (data[0]?.LastIndexOf("@") != -1)
                        {
                            string mode = data[0].Substring(11);
                            current.EmailAddresses.Add($"{data[1]}:{mode}");
                        }
                        else
                        {
                            current.EmailAddresses.Add($"{data[1]}:");
                        }

                        break;
                    case TOKEN_IMPP:
                        current.ImAddresses.Add(this.ConvertImAddress(data[1]));
                        break;
                    case TOKEN_NOTE1:
                        SetNote(current, data[1]);
                        break;
                    case TOKEN_ORG:
                        current.Organisation = data[1];
                        break;
                    case TOKEN_TEL_WORK:
                        current.CompanyPhoneNumber = data[1];
                        break;
                    case TOKEN_TEL_HOME1:
                        current.HomePhoneNumber = data[1];
                        break;
                    case TOKEN_TEL_CELL:
                        current.MobilePhoneNumber = data[1];
                        break;
                    case TOKEN_TEL_PAGER:
                        current.PagerNumber = data[1];
                        break;
                    case TOKEN_TEL_FAX:
                        current.FaxNumber = data[1];
                        break;
                    case TOKEN_TEL_VOICE:
                        current.OfficePhoneNumber = data[1];
                        break;
                    case TOKEN_BDAY:
                        current.RawBirthday = this.ConvertToDateTime(current, data[1]);
                        current.TextBirthDay = data[1];
                        break;
                    case TOKEN_ANNIVERSARY:
                        current.Anniversary = this.ConvertToDateTime(current, data[1]);
                        break;
                    case TOKEN_X_ALT_ADDRESSBOOK:
                        // The match ignores case. The whole card, including lines already read, is
                        // reparsed as a group, and the partly built contact is discarded without
                        // being saved.
                        if (data[1].Equals(FOLDER_DISTRIBUTION_LIST, StringComparison.OrdinalIgnoreCase))
                        {
                            // found list format
                            this.ProcessList(addressbook, card);
                            return;
                        }

                        current.Type = this.GetType(data[1]);
                        break;
                    case TOKEN_URL:
                        current.PersonalWebSite = data[1];
                        break;
                    case TOKEN_NOTE:
                        // Appends directly with no separator, unlike SetNote, which puts a blank
                        // line between notes.
                        current.Comments = current.Comments + "Custom Field: " + data[1];
                        break;
                    case TOKEN_X_UNKNOWN:
                        current.Comments += COMMENT_FROM_OLDER_DEVICE + data[1]; break;
                    default:
                        break;
                }
            }

            // A contact is never saved without an id. The exception carries the card's text and is
            // caught and tracked by ProcessVCF.
            if (current.Id == null)
            {
                throw new OracleCommunicationExporterException("Invalid record without uid: " + string.Join("\r\n", card));
            }

            this.processor.SaveContact(current);
        }

        /// <summary>
        /// Builds a group from the same card lines. The group id uses "-n-" rather than "@", so it
        /// differs from a contact id built from the same value.
        /// </summary>
        private void ProcessList(string addressbook, IEnumerable<string> card)
        {
            InternalGroup current = new InternalGroup(this.configuration, this.userId)
            {
                AddressBook = addressbook,
            };

            HashSet<string> members = new HashSet<string>();
            foreach (var line in card)
            {
                if (!line.Contains(":"))
                {
                    continue;
                }
                string[] data = line.Split(new[] { ':' }, 2);
                switch (data[0])
                {
                    case TOKEN_BEGIN:

                        if (data[1].Equals(VCARD_VALUE))
                        {
                            continue;
                        }

                        throw new ArgumentOutOfRangeException("BEGIN", data[1], "Invalid Value");
                    case TOKEN_VERSION:
                    case TOKEN_VERSION1:
                        current.Id = data[1]?.Replace("\\", string.Empty) + "-n-" + this.userId;
                        break;
                    case TOKEN_N:
                        current.Name = data[1];
                        break;
                    case TOKEN_X_EVOLUTION_EMAIL:
                        // Member ids are built the same way as contact ids, so they equal the Id
                        // of the matching contact. The set drops duplicate members.
                        string memberId = data[1]?.Replace("\\", string.Empty) + "@" + this.userId;
                        if (!members.Contains(memberId))
                        {
                            members.Add(memberId);
                        }
                        break;
                    default:
                        break;
                }
            }

            if (current.Id == null)
            {
                throw new OracleCommunicationExporterException("Invalid Group without uid: " + string.Join("\r\n", card));
            }

            // The group is saved before its members, which carry its Id and Name. Members are
            // saved with success counting turned off.
            this.processor.SaveGroup(current);
            foreach (string member in members)
            {
                InternalGroupMember groupMember = new InternalGroupMember(this.configuration, this.userId)
                {
                    GroupId = current.Id,
                    GroupName = current.Name,
                    MemberId = member,
                };

                processor.SaveGroupMember(groupMember, false);
            }
        }

        /// <summary>
        /// The value is lowercased before matching. Null, and anything that is not matched, fall
        /// back to Work.
        /// </summary>
        private int GetType(string value)
        {
            switch (value?.ToLower())
            {
                case TYPE_WORK:
                    return (int)InternalAddressType.Work;

                case TOKEN_ADR_HOME:
                case FOLDER_DISTRIBUTION_LIST:
                case TYPE_HOME:
                case HINT_HOME:
                    return (int)InternalAddressType.Home;

                default:
                    return (int)InternalAddressType.Work;
            }
        }

        /// <summary>
        /// Splits on semicolons and drops empty parts, then puts each part on its own line: ";;12
        /// Main St;Town;;12345" becomes three lines. Null or all-empty input gives null.
        /// </summary>
        private string FormatAddress(string value)
        {
            var addressParts = value?.Split(";", StringSplitOptions.RemoveEmptyEntries);
            if (addressParts == null || addressParts.Count() == 0)
            {
                return null;
            }

            return string.Join(Environment.NewLine, addressParts);
        }

        /// <summary>
        /// Removes every listed protocol prefix wherever it appears, so "skype:user1" becomes
        /// "user1". Null stays null.
        /// </summary>
        private string ConvertImAddress(string value)
        {
            var protocols = new string[] { "aim:", "msn:", "yahoo:", "skype:", "jabber:" };
            foreach (var protocol in protocols)
            {
                value = value?.Replace(protocol, string.Empty);
            }
            return value;
        }

        /// <summary>
        /// The first note is stored as is; later notes follow a blank line.
        /// </summary>
        private void SetNote(InternalContact item, string value)
        {
            if (item.Comments == null)
            {
                item.Comments = string.Empty;
            }
            string newlines = item.Comments.Length > 0 ? Environment.NewLine + Environment.NewLine : string.Empty;
            item.Comments = item.Comments + newlines + value;
        }

        /// <summary>
        /// Empty entries are kept when splitting, so positions stay aligned: "A;B;;C" sets SurName
        /// A, ForeName B and Title C, and leaves MiddleName and Postfix untouched. Missing or empty
        /// positions never overwrite a field.
        /// </summary>
        private static void SetName(InternalContact item, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            List<KeyValuePair<int, Action<string>>> dataValues = new List<KeyValuePair<int, Action<string>>>
            {
                new KeyValuePair<int, Action<string>>(0, (x) => item.SurName = x),
                new KeyValuePair<int, Action<string>>(1, (x) => item.ForeName = x),
                new KeyValuePair<int, Action<string>>(2, (x) => item.MiddleName = x),
                new KeyValuePair<int, Action<string>>(3, (x) => item.Title = x),
                new KeyValuePair<int, Action<string>>(4, (x) => item.Postfix = x),
            };

            string[] values = value.Split(new[] { ';' }, StringSplitOptions.None);
            foreach (var kv in dataValues)
            {
                if (values.Length >= kv.Key + 1 && !string.IsNullOrEmpty(values[kv.Key]))
                {
                    kv.Value.Invoke(values[kv.Key]);
                }
            }
        }

        /// <summary>
        /// Only the first eight characters are parsed, as yyyyMMdd in the invariant culture, so a
        /// trailing time part is ignored. A value under eight characters, or one with separators
        /// inside the first eight, fails. On failure a warning is tracked against the contact and
        /// default(DateTime) is returned.
        /// </summary>
        private DateTime ConvertToDateTime(InternalContact item, string value)
        {
            string dateValue = value?.Length >= 8 ? value.Substring(0, 8) : null;
            if (dateValue != null && DateTime.TryParseExact(dateValue, new string[] { "yyyyMMdd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
            {
                return date;
            }

            logger.Error("Unable to parse birthday/anniversary data from Oracle Export", value);
            this.processor.TrackWarning(item, "Failed to parse Birthday/Anniversary Field : " + value + " is not a valid date");
            return default;
        }

    }
}
