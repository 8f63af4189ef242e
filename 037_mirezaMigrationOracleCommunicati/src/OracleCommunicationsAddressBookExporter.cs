using mireza.Common;
using mireza.Common.Exceptions;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Oracle.Communications.Models.Wrappers;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Oracle.Communications
{
    public class OracleCommunicationExporterException : Exception
    {
        public OracleCommunicationExporterException() : base() { }
        public OracleCommunicationExporterException(string message) : base(ExceptionMessageBuilder.BuildExportException(message)) { }
        public OracleCommunicationExporterException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildExportException(message), innerException) { }
    }
    /// <summary>
    /// Exports every address book of one user as vCards, paging through contacts in batches of the
    /// configured size.
    /// </summary>
    public class OracleCommunicationsAddressBookExporter : OracleCommunicationsBaseExporter
    {
        private IVCardProcessor _vCardProcessor = null;
        private IOracleCommunicationsAddressBookProcessor _addressBookProcessor = null;

        public OracleCommunicationsAddressBookExporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics statistics, IImportMonitor monitor) : base(configuration, userConfiguration, statistics, monitor)
        {
            InitWebRequestHelper(new OracleCommunicationsWebRequestHelper(configuration, Username, Password));

            // Without a user id the processors stay null and are expected to be supplied through
            // the Init methods.
            if (UserId != null)
            {
                OracleCommunicationsContactProcessor proc = new(statistics, configuration, userConfiguration);
                InitVCardProcessor(new VCardProcessor(proc, configuration, UserId));
                InitAddressBookProcessor(new OracleCommunicationsAddressBookProcessor(configuration, userConfiguration, statistics));
            }
        }

        protected override string Username
        {
            get { return _configuration.OracleCommunicationsContactsUsername; }
        }

        protected override string Password
        {
            get { return _configuration.OracleCommunicationsContactsPassword; }
        }

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns the configured OracleCommunications endpoint
        /// </summary>
        /// <returns></returns>
        private string GetBaseContactsUrl()
        {
            return _configuration.OracleCommunicationsContactsRestEndpoint;
        }

        /// <summary>
        /// Returns the OracleCommunications endpoint for addressbooks
        /// </summary>
        /// <returns></returns>
        private string GetAddressBooksUrl()
        {
            return $"{GetBaseContactsUrl()}addressbooks";
        }

        /// <summary>
        /// Returns the configured number of contacts the request should return
        /// </summary>
        /// <returns></returns>
        private int GetExportBatchSize()
        {
            return _configuration.OracleCommunicationsContactsBatchSize;
        }

        /// <summary>
        ///  Initializes the configured vCardProcessor
        /// </summary>
        /// <param name="vCardProcessor"></param>
        public void InitVCardProcessor(IVCardProcessor vCardProcessor)
        {
            _vCardProcessor = vCardProcessor;
        }

        /// <summary>
        /// Initializes the configured address book processor
        /// </summary>
        /// <param name="addressBookProcessor"></param>
        public void InitAddressBookProcessor(IOracleCommunicationsAddressBookProcessor addressBookProcessor)
        {
            _addressBookProcessor = addressBookProcessor;
        }

        /// <summary>
        /// Returns a list of all the user's addressbooks
        /// </summary>
        /// <returns></returns>
        public List<string> GetAddressBooks()
        {
            // Lists books from the base endpoint without a user path and returns only their
            // display names.
            return ExecuteSearchAddressBooks().Select(x => x.displayname).ToList();
        }

        /// <summary>
        /// Main function for export. This function obtains a list of addressbooks for a user to process
        /// </summary>
        public void ProcessAddressBooks()
        {
            try
            {
                // Any failure while listing books counts as one export failure for the user;
                // failures within a single book are handled per book instead.
                ExecuteSearchAddressBooks(UserEmail)?.ForEach(x => ProcessAddressBook(x));
            }
            catch (Exception ex)
            {
                _userStatistics.ContactExportFailure += 1;
                _logger.Error(ex, "Failed to export any contacts for user {0}", UserId);
            }

            // Runs even after a failure so the monitor always receives the current statistics.
            _monitor?.ProcessContacts(_userStatistics, false);
        }

        /// <summary>
        /// For each addressbook we create a vCard file.
        /// </summary>
        /// <param name="addressbook"></param>
        private void ProcessAddressBook(AddressBookEntry addressbook)
        {
            try
            {
                // The book whose uri ends in "/me" is treated as the user's default book and named
                // "Default".
                bool IsDefaultAddressBook = addressbook.uri.EndsWith("/me");
                InternalAddressBook migrationAddressBook = new(_configuration, UserId)
                {
                    Id = IsDefaultAddressBook ? AsUserEmailHelper.ImportExportAsEmailAddress(UserId, _configuration.ImportDomain) : addressbook.displayname,
                    Name = IsDefaultAddressBook ? "Default" : addressbook.displayname
                };
                // The first request fetches offset zero and also reports the total, which sizes
                // the remaining requests.
                int totalContacts = ExecuteGetContacts(migrationAddressBook, addressbook.uri, 0);

                //  Based on the total contact count we calculate the number of batch requests to issue
                for (int i = 1; i < Math.Ceiling((decimal)totalContacts / (decimal)GetExportBatchSize()); i++)
                {
                    // Example: 250 contacts with batch size 100 gives ceiling 3, so pages 1 and 2
                    // follow page 0. A batch size of zero makes the division throw, which is
                    // caught below.
                    ExecuteGetContacts(migrationAddressBook, addressbook.uri, i);
                }
                _logger.Debug("Processing {0} contacts from {1} with Id {2}", totalContacts, migrationAddressBook.Name, migrationAddressBook.Id);

                //  Once complete save the address book results
                _addressBookProcessor.SaveAddressBookResult(migrationAddressBook);
            }
            catch (Exception ex)
            {
                // Do not exit since we still want to process other address books if an error occurs during processing the address book
                _logger.Error(ex, $"Failed to export the contacts for user {UserId}");
                _userStatistics.ContactExportFailure += 1;
            }
        }

        /// <summary>
        /// Executes an HTTP request and returns the addressbooks
        /// </summary>
        /// <returns></returns>
        private List<AddressBookEntry> ExecuteSearchAddressBooks(string usersIdentity = null)
        {
            // With an identity the url becomes "contacts/{identity}contacts/" under the base
            // endpoint; the base is expected to end in a slash.
            string url = $"{GetBaseContactsUrl()}{(usersIdentity != null ? $"contacts/{usersIdentity}contacts/" : string.Empty)}";
            var content = Execute("executing addressbooks search", url, "GET", null, null);
            // An empty or unparsable listing yields an empty list rather than null.
            return ParseResponse<AddressBookListResponse>(content)?.addressbook?.ToList() ?? new List<AddressBookEntry>();
        }

        /// <summary>
        /// Executes an HTTP request for a batch of contacts and returns the total number of contacts in the addressbook
        /// </summary>
        /// <param name="migrationAddressBook"></param>
        /// <param name="url"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        private int ExecuteGetContacts(InternalAddressBook migrationAddressBook, string url, int offset)
        {
            Dictionary<string, string> headers = new()
            {
                { "Accept", "application/json; charset=UTF-8" },
                { "Ocp-Apim-Subscription-Key", "<subscription-key>" },
                { "X-PAGING", GetExportBatchSize().ToString() },
                { "X-OFFSET", (offset * GetExportBatchSize()).ToString() }
            };
            var content = Execute("executing get all contacts", Tune(url), headers, "GET", null, null);
            ContactsResponse response = ParseResponse<ContactsResponse>(content);
            // An empty page is treated as an error, so an empty book aborts and is counted as a
            // failure.
            if (response.entry == null || response.entry.Length == 0)
            {
                throw new OracleCommunicationExporterException("Invalid response: " + content);
            }

            WriteAddressBookToFileSystem(url, new AddressBookLinks { addressbook = response.entry.Select(x => new ContactLink { uri = x.uri }).ToArray() }, migrationAddressBook);

            int totalResults;
            // A missing or non-numeric total leaves zero, so only the first page is fetched.
            int.TryParse(response.totalResults, out totalResults);
            return totalResults;
        }

        /// <summary>
        /// Executes a post request to the remote endpoint by providing the uris of each contact
        /// The remote endpoint returns as part of the response a vCard string with all of the information for the contact.
        /// This function then stores each separate request into a separate file until all the contact batch has been processed
        /// </summary>
        /// <param name="url">Remote endpoint</param>
        /// <param name="addressBookLinks">Returned object with an embedded contact array</param>
        /// <param name="addressBook">The addressbook files are being written in</param>
        private void WriteAddressBookToFileSystem(string url, AddressBookLinks addressBookLinks, InternalAddressBook addressBook)
        {
            try
            {
                Dictionary<string, string> headers = new()
                {
                    { "Ocp-Apim-Subscription-Key", "<subscription-key>" },
                    { "Accept", "text/x-vcard; version=3.0" },
                    { "Prefer-Format", "mailboxpro" }
                };

                string requestBody = JsonConvert.SerializeObject(addressBookLinks);
                string content = Execute("executing get contacts by uri", Tune(url), headers, "POST", "application/json", requestBody);

                // Splitting on "\nEND:VCARD\n" removes that terminator from every card, and empty
                // pieces are dropped.
                _vCardProcessor.ProcessVCF(addressBook.Name, mireza.Common.StringExtensions.Split(content, "\nEND:VCARD\n", StringSplitOptions.RemoveEmptyEntries).ToList());
            }
            catch (Exception ex)
            {
                // Errors are recorded against the book and swallowed, so the remaining pages of
                // the book are still fetched.
                _addressBookProcessor.SaveAddressBookError(addressBook, ex);
                _logger.Error(ex, "Error processing contacts");
            }
        }

        /// <summary>
        /// Transforms the URL from the returned REST addressbook. We use the provided  URL prefix strip it from the URL and hand it to an 
        /// HTTP request
        /// </summary>
        /// <param name="originalUri"></param>
        /// <returns></returns>
        private string Tune(string originalUri)
        {
            string fragment = "contacts/";
            int startPosition = originalUri.IndexOf(fragment);
            // Keeps everything after the first "contacts/" and reroutes it under the address books
            // endpoint. If the fragment is absent, IndexOf gives -1 and the substring starts at
            // index 8.
            return $"{GetAddressBooksUrl()}contacts/{originalUri.Substring(startPosition + fragment.Length)}";
        }
    }
}
