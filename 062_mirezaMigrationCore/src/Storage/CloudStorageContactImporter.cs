/*
 * Copies one address book's contacts from the import database into cloud storage as a vCard file
 * plus a JSON metadata file. ProcessContacts reports status and calls ProcessAddressBook, which
 * queries entries by user and address book name and loads each contact. ExportContact checks
 * migration history: contacts already handled get a 201 result, and the others are saved by
 * SaveContactToStorage and get a 200 result. Failures inside ExportContact become a 500 result
 * while the loop continues, but a contact that fails to load aborts the whole address book with a
 * CoreImportException. SaveContactToStorage rewrites the domains of email and IM addresses on the
 * contact, then uploads the vCard built by PrepareVCard followed by the JSON.
 */
using mireza.Common;
using mireza.Common.DI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using vCards;

namespace mireza.Migration.Core.Storage
{
    public class CloudStorageContactImporter : CloudStorageImporter
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("CloudStorageContactImporter");

        public CloudStorageContactImporter(Configuration configuration,
                                           UserConfiguration userConfiguration,
                                           IUserStatistics userStatistics,
                                           CloudStorageService storageService) :
            base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Contacts, typeof(InternalContact))
        {
        }

        public void ProcessContacts(InternalAddressBook addressBook)
        {
            logger.Debug("Processing contacts of addressBook: {0}", addressBook.Name);
            _userStatistics.UpdateStatus("Reading contact data from Address Book: " + addressBook.Name, MigrationState.InProgress);

            ProcessAddressBook(addressBook);
        }

        private void ProcessAddressBook(InternalAddressBook o)
        {
            try
            {
                // The keys select rows by user Id and address book name.
                var values = new Dictionary<string, object>
                {
                    { "UserId", _userId },
                    { "AddressBook", o.Name }
                };

                var contactItems = _dbAccess.GetEntries(values, false);

                foreach (var item in contactItems)
                {
                    // A new instance per entry keeps loaded state from carrying over between
                    // contacts.
                    var c = new InternalContact(_configuration, _userId);

                    if (c.Load(item.Id))
                    {
                        ExportContact(c);
                    }
                    else
                    {
                        // Unlike failures in ExportContact, this escapes the loop. It is wrapped
                        // below, so the rest of this address book is not processed.
                        throw new DatabaseException("Unable to load the contact meta data from the import database for. Id:" + item.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new CoreImportException("Error processing contact items. Msg: " + ex.Message, ex);
            }
        }

        private void ExportContact(InternalContact o)
        {
            try
            {
                // The history manager is resolved on each call. An existing history result means
                // nothing is uploaded and a 201 result is recorded.
                if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _userId, o.Id))
                {
                    logger.Debug("We already have a history item for this contact: {0}", o.Id);

                    // Update statistics, soring in MessageHistory
                    ItemResultsHelper.ProcessResults(_configuration,
                                                     _dbAccess,
                                                     _userStatistics,
                                                     new BatchResult[] { new BatchResult(o.Id, 201, "Item already exists") },
                                                     MessageType.Contact,
                                                     new ImportMessageBase[] { new ImportMessageBase(o.Id, 0) },
                                                     _userId,
                                                     false,
                                                     false);
                }
                else
                {
                    // The 200 result below is recorded only after both uploads succeed. If saving
                    // throws, the catch records a 500 result instead.
                    SaveContactToStorage(o);

                    // Update statistics, soring in MessageHistory
                    ItemResultsHelper.ProcessResults(_configuration,
                                                     _dbAccess,
                                                     _userStatistics,
                                                     new BatchResult[] { new BatchResult(o.Id, 200, "Processed") },
                                                     MessageType.Contact,
                                                     new ImportMessageBase[] { new ImportMessageBase(o.Id, 0) },
                                                     _userId,
                                                     false,
                                                     false);
                }
            }
            catch (Exception ex)
            {
                // Errors from the history check, the save or the result recording all end here.
                // The contact is recorded with code 500 and the exception message, and the
                // caller's loop continues.
                ItemResultsHelper.ProcessResults(_configuration,
                                                     _dbAccess,
                                                     _userStatistics,
                                                     new BatchResult[] { new BatchResult(o.Id, 500, ex.Message) },
                                                     MessageType.Contact,
                                                     _userId);
            }
        }

        /// <summary>
        /// Changes the contact in place (address domains) before building both uploads, so the
        /// vCard and the JSON carry the rewritten addresses. The vCard is uploaded before the JSON.
        /// Errors are logged and rethrown to ExportContact.
        /// </summary>
        private void SaveContactToStorage(InternalContact o)
        {
            try
            {
                logger.Debug("Attempting to save contact:{0}", o.Id);

                var metaData = new Dictionary<string, string>
                {
                    {  "AddressBook", o.AddressBook }
                };

                // Rewritten before PrepareVCard, which reads EmailAddresses for the extra email
                // entries.
                o.EmailAddresses = ReplaceExportedEmailAddressDomains(o.EmailAddresses);
                o.ImAddresses = ReplaceExportedEmailAddressDomains(o.ImAddresses);

                // Note: vCards include the address book, we need to replace the domains of the UID, FN, TEL, and EMAIL properties before serialiseing in the OS format.
                //       https://tools.ietf.org/html/rfc6350
                var saveReferences = BuildContentReferences(true,
                                                            o.Id,
                                                            StorageObjectType.Contacts,
                                                            "vcf",
                                                            null,
                                                            o.MD5Hash,
                                                            StorageFileObjectType.None,
                                                            metaData);

                // The vCard bytes are uploaded first. If the JSON upload fails, the vCard already
                // exists in storage.
                var vcardContact = PrepareVCard(o);
                _storageService.UploadObject(saveReferences.File, vcardContact, true);

                // Upolad the json meta.
                using (var jsonMetaData = _storageService.GenerateJsonMetaDataStream(o, Formatting.Indented))
                {
                    _storageService.UploadObject(saveReferences.Json, jsonMetaData, false);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Unable to save contact. Id: {0} ", o.Id);
                throw;
            }
        }

        private List<string> ReplaceExportedEmailAddressDomains(List<string> strAddresses)
        {
            string[] split;

            List<String> returnList = new List<string>();
            foreach (var i in strAddresses)
            {
                if (String.IsNullOrEmpty(i))
                {
                    continue;
                }

                // Entries without a colon, or with more than one, do not split into exactly two
                // parts and are kept unchanged.
                split = i.Split(':');

                if (split.Length == 2 && !String.IsNullOrEmpty(split[0]))
                {
                    // Only the address part is lower-cased and domain-replaced; the label after
                    // the colon is kept as it is.
                    string emailAddress = split[0].ToLowerInvariant();
                    DomainReplacer.ReplaceDomainAddreses(ref emailAddress, DomainReplacementType.Contact, _configuration);
                    returnList.Add(emailAddress + ':' + split[1]);
                }
                else
                {
                    returnList.Add(i);
                }
            }

            return returnList;
        }

        /// <summary>
        /// Maps the contact onto a vCard with fixed slots: three delivery addresses, eleven phones,
        /// two websites and one note, plus one nickname and a preferred main email. Each slot is
        /// added whatever its field holds. The vCard is serialised to text with a UTF-8 charset
        /// header and returned as UTF-8 bytes.
        /// </summary>
        private Byte[] PrepareVCard(InternalContact o)
        {
            vCard vcard = new vCard()
            {
                DisplayName = o.DisplayName,
                FamilyName = o.SurName,
                GivenName = o.ForeName,
                NamePrefix = o.Prefix,
                NameSuffix = o.Postfix,
                Organization = o.Organisation,
                Title = o.Title,
                Department = o.Department,
                AdditionalNames = o.MiddleName,
                Office = o.Location,
                Role = o.Profession,
            };

            // EpochTime marks "no birthday", in which case BirthDate is left unset.
            if (o.RawBirthday != DateTimeUtility.EpochTime)
            {
                vcard.BirthDate = o.RawBirthday;
            }

            vcard.Nicknames.Add(o.Nickname);

            vCardSubproperty middleSubPropties = new vCardSubproperty("middle", o.MiddleName);

            // Home address
            vCardDeliveryAddress homeAddress = new vCardDeliveryAddress()
            {
                IsHome = true,
                City = o.HomeAddressCity,
                Country = o.HomeAddressCountry,
                PostalCode = o.HomeAddressPostCode,
                Street = o.HomeAddressStreet,
                AddressType = vCardDeliveryAddressTypes.Home | vCardDeliveryAddressTypes.Domestic,
                Region = o.HomeAddressState
            };

            // The other address carries neither the home nor the work flag, and its type is None.
            vCardDeliveryAddress otherAddress = new vCardDeliveryAddress()
            {
                City = o.OtherAddressCity,
                Country = o.OtherAddressCountry,
                PostalCode = o.OtherAddressPostCode,
                Street = o.OtherAddressStreet,
                AddressType = vCardDeliveryAddressTypes.None,
                Region = o.OtherAddressState
            };

            // Work address
            vCardDeliveryAddress workAddress = new vCardDeliveryAddress()
            {
                IsWork = true,
                City = o.WorkAddressCity,
                Country = o.WorkAddressCountry,
                PostalCode = o.WorkAddressPostCode,
                Street = o.WorkAddressStreet,
                AddressType = vCardDeliveryAddressTypes.Domestic | vCardDeliveryAddressTypes.Work,
                Region = o.WorkAddressState
            };

            // Added in the order home, other, work.
            vcard.DeliveryAddresses.Add(homeAddress);
            vcard.DeliveryAddresses.Add(otherAddress);
            vcard.DeliveryAddresses.Add(workAddress);

            // Email addresses
            string mainAddress = o.EmailAddress;
            // Lower-cased and domain-replaced only when present. The preferred main email is added
            // below either way.
            if (!String.IsNullOrEmpty(mainAddress))
            {
                mainAddress = mainAddress.ToLowerInvariant();
                DomainReplacer.ReplaceDomainAddreses(ref mainAddress, DomainReplacementType.Contact, _configuration);
            }

            vCardEmailAddress mainEmail = new vCardEmailAddress()
            {
                Address = mainAddress,
                EmailType = vCardEmailAddressType.None,
                IsPreferred = true
            };

            vcard.EmailAddresses.Add(mainEmail);

            foreach (var i in o.EmailAddresses)
            {
                vcard.EmailAddresses.Add(new vCardEmailAddress(i.Split(':')[0]));
            }

            // Phone numbers

            var homeTel = new vCardPhone()
            {
                IsHome = true,
                IsPreferred = true,
                FullNumber = o.HomePhoneNumber,
                PhoneType = vCardPhoneTypes.Home
            };

            // The first home number and the first office number are the two entries marked
            // preferred.
            vcard.Phones.Add(homeTel);

            var homeTel2 = new vCardPhone()
            {
                IsHome = true,
                FullNumber = o.HomePhoneNumber2,
                PhoneType = vCardPhoneTypes.Home
            };

            vcard.Phones.Add(homeTel2);

            var officeTel = new vCardPhone()
            {
                IsWork = true,
                IsPreferred = true,
                FullNumber = o.OfficePhoneNumber,
                PhoneType = vCardPhoneTypes.Work
            };

            vcard.Phones.Add(officeTel);

            var officeTel2 = new vCardPhone()
            {
                IsWork = true,
                FullNumber = o.OfficePhoneNumber2,
                PhoneType = vCardPhoneTypes.Work
            };

            vcard.Phones.Add(officeTel2);

            var mobileTel = new vCardPhone()
            {
                IsCellular = true,
                FullNumber = o.MobilePhoneNumber,
                PhoneType = vCardPhoneTypes.Cellular
            };

            vcard.Phones.Add(mobileTel);

            var carTel = new vCardPhone()
            {
                IsCar = true,
                FullNumber = o.CarPhoneNumber,
                PhoneType = vCardPhoneTypes.Car
            };

            vcard.Phones.Add(carTel);

            var workFax = new vCardPhone()
            {
                IsFax = true,
                FullNumber = o.FaxNumber,
                PhoneType = vCardPhoneTypes.Fax | vCardPhoneTypes.Work
            };

            // The work fax combines the Fax and Work flags, while the home fax uses Fax alone.
            vcard.Phones.Add(workFax);

            var homeFax = new vCardPhone()
            {
                IsFax = true,
                FullNumber = o.HomeFaxNumber,
                PhoneType = vCardPhoneTypes.Fax
            };

            vcard.Phones.Add(homeFax);

            var voip = new vCardPhone()
            {
                IsVoice = true,
                FullNumber = o.VoipNumber,
                PhoneType = vCardPhoneTypes.Voice
            };

            vcard.Phones.Add(voip);

            var pager = new vCardPhone()
            {
                IsPager = true,
                FullNumber = o.PagerNumber,
                PhoneType = vCardPhoneTypes.Pager
            };

            vcard.Phones.Add(pager);

            var other = new vCardPhone()
            {
                FullNumber = o.OtherPhoneNumber,
                PhoneType = vCardPhoneTypes.None
            };

            vcard.Phones.Add(other);

            // Websites
            var webSite1 = new vCardWebsite()
            {
                IsPersonalSite = true,
                Url = o.PersonalWebSite,
                WebsiteType = vCardWebsiteTypes.Personal
            };

            vcard.Websites.Add(webSite1);

            var webSite2 = new vCardWebsite()
            {
                IsWorkSite = true,
                Url = o.WorkWebSite,
                WebsiteType = vCardWebsiteTypes.Work
            };

            vcard.Websites.Add(webSite2);

            // Notes
            var comments = new vCardNote(o.Comments);
            vcard.Notes.Add(comments);

            // Write vCard
            vCardStandardWriter writer = new vCardStandardWriter();

            using (var writeStream = new StringWriter())
            {
                // The writer is given the UTF-8 header name, and the text is then encoded with
                // UTF-8, so the declared charset matches the bytes.
                writer.Write(vcard, writeStream, System.Text.Encoding.UTF8.HeaderName);

                return System.Text.Encoding.UTF8.GetBytes(writeStream.ToString());
            }
        }
    }
}
