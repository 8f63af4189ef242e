/*
 * Reads person and calendar-resource documents from a Notes directory through the Domino COM API
 * and turns them into UserConfiguration objects for migration. GetAllUsers opens a session, walks
 * the configured user view through GetUserList and then every configured resource view through
 * GetResourceList. GetAllUsersCached runs that under a named mutex and stores each user as a JSON
 * row, returning those rows on later calls. ReadConnectionMap builds a case-insensitive
 * alias-to-server map from the connection database, and GetCachedServerConnectionMap caches it the
 * same way. Every document loop fetches the next document before releasing the current COM object.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using Domino;
using System.Runtime.InteropServices;
using mireza.Common;
using mireza.Migration.Core.Windows;
using mireza.Migration.Core;

namespace mireza.Migration.Notes
{
    public class NotesUserService
    {
        #region local variables

        /// <summary>
        /// Settings for the Notes server, directory databases, views and field names, read by every
        /// instance method.
        /// </summary>
        readonly Core.Configuration _configuration;
        /// <summary>
        /// Cache table access used only by GetAllUsersCached to read and bulk-insert serialized
        /// users.
        /// </summary>
        readonly IDbAccess _dbAccess;

        /// <summary>
        /// Values are in milliseconds, so this is one minute.
        /// </summary>
        public const int NotesMutexWaitTime = 60000;
        public const int NotesMutexMaxWaitTime = 300000; //5 minutes max

        #endregion
        #region constructor

        public NotesUserService(Core.Configuration configuration)
        {
            //cache database access
            _configuration = configuration;
            // Access is created with caching on and labelled with this class's type name.
            _dbAccess = DbAccessFactory.Create(_configuration, typeof(InternalObjectCache), MethodBase.GetCurrentMethod().ReflectedType.ToString(), useCache: true);
        }
        #endregion

        #region + User methods +

        /// <summary>
        /// Static so the static helpers below can log through the same logger as the instance
        /// methods.
        /// </summary>
        static NLog.Logger trace = NLog.LogManager.GetLogger("Notes.UserService");

        //returns the users and resources of the Notes directory

        public List<UserConfiguration> GetAllUsers(bool throwException = true)
        {
            var result = new List<UserConfiguration>();
            // A new session is opened on every call and passed to both list readers, so they share
            // one login.
            NotesSession session = GetNotesSession(_configuration);

            // Errors from the user list are not caught here, so they propagate whatever
            // throwException says; the flag only governs the resource list below.
            result = GetUserList(session);
            trace.Debug("found users:{0}", result.Count);

            try
            {
                //handle the resource list
                var resources = GetResourceList(session);
                trace.Debug("found resources:{0}", resources.Count);
                result.AddRange(resources);
            }
            catch (Exception ex)
            {
                trace.Error(ex, "exception get resources: {0}", ex.Message);
                // With throwException false, a resource failure still returns the users read so
                // far.
                if (throwException)
                {
                    throw;
                }
            }
            return result;

        }

        public List<UserConfiguration> GetAllUsersCached()
        {
            // The whole check-query-insert sequence runs under the NotesDatabaseAccess mutex, so
            // concurrent callers cannot both find an empty cache and insert duplicate rows.
            return MutexLocker.LockAndExecute(
                () =>
                {
                    trace.Debug("Get cache items");

                    var cache = _dbAccess.GetObjects<InternalObjectCache>(
                        new Dictionary<string, object> { { nameof(InternalObjectCache.UserId), MethodBase.GetCurrentMethod().ReflectedType.ToString() }, } // the cache type goes into the name slot (UserId) of InternalBase
                    );


                    //check for already imported users
                    if (cache.Count > 0)
                    {
                        // Any cached rows are returned as they are; nothing here checks their age
                        // or compares them with Notes.
                        trace.Debug("returning {0} cached users", cache.Count);
                        // Each row's Value holds one UserConfiguration serialized as JSON at the
                        // insert below.
                        var result = cache
                            .Select(c => Newtonsoft.Json.JsonConvert.DeserializeObject<UserConfiguration>(c.Value))
                            .ToList<UserConfiguration>();

                        return result;
                    }
                    //back to notes
                    trace.Debug("query Notes for users");

                    // A resource error leaves the cache empty, and this run returns users only, so
                    // a later run queries Notes again.
                    List<UserConfiguration> users;
                    try
                    {
                        // Passing true makes a resource failure throw, so a partial list never
                        // reaches the cache.
                        users = this.GetAllUsers(true);
                    }
                    catch (Exception ex)
                    {
                        trace.Warn(ex, "users are not cached: {0}", ex.Message);
                        // The retry reads users from Notes again as well, and any exception from
                        // this second call is not caught here.
                        return this.GetAllUsers(false);
                    }
                    // One cache row is built per user, holding the user as JSON.
                    cache = users
                        .Select(u => new InternalObjectCache(_configuration, MethodBase.GetCurrentMethod().ReflectedType.ToString()) { Value = Newtonsoft.Json.JsonConvert.SerializeObject(u) })
                        .ToList()
                        ;

                    // AsDictionary turns each row into a column-to-value map, the shape BulkInsert
                    // takes.
                    var values = cache
                        .Select(c => (Dictionary<string, object>)c.AsDictionary())
                        .ToList();

                    // If the user list is empty, nothing is written and the next call queries
                    // Notes again.
                    _dbAccess.BulkInsert(values);
                    trace.Debug("saved {0} objects to cache", cache.Count);
                    return users;
                }
                ,
                MutexNames.NotesDatabaseAccess
            );
        }



        /// <summary>
        /// Intializes a NotesSession
        /// </summary>
        /// <returns></returns>
        static NotesSession GetNotesSession(Core.Configuration configuration)
        {
            var notesSession = new NotesSessionClass();
            // The session logs in with the configured admin password; it must be initialized
            // before any database is opened.
            notesSession.Initialize(configuration.NotesAdminPassword);
            // Documents are read in their native format rather than converted to MIME.
            notesSession.ConvertMime = false; //do not convert to MIME
            return notesSession;
        }


        /// <summary>
        /// Gets a map of connection names and server names from the connection database
        /// </summary>
        /// <param name="session"></param>
        /// <param name="configuration"></param>
        /// <returns></returns>
        internal static Dictionary<string, string> ReadConnectionMap(NotesSession session, Core.Configuration configuration)
        {
            NotesDatabase db;
            NotesDocument doc;
            NotesView cnview;
            String serverNameLong, serverName;

            // Case-insensitive keys let the MailServer lookup in GetUserConfiguration match an
            // alias regardless of case.
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            db = null;
            cnview = null;

            try
            {
                if (session == null)
                {
                    // A missing session is replaced by a new one built from the configuration.
                    session = GetNotesSession(configuration);
                }

                // An empty server name opens the database locally; false means it is not created
                // if absent.
                db = session.GetDatabase(string.Empty, "connection/connection.nsf", false);

                if (db == null)
                {
                    trace.Warn("Could not find 'connection/connection.nsf'.");
                    // Null, unlike the empty map returned after an exception, tells the caller the
                    // database or view is missing.
                    return null;
                }

                trace.Warn("Connection database found");

                if (!db.IsOpen)
                {
                    trace.Debug("attempt to opent database");
                    // The view can only be read from an open database.
                    db.Open();
                }

                cnview = db.GetView("Aliases");
                if (cnview == null)
                {
                    trace.Warn("could not load Aliases view");
                    return null;
                }

                trace.Debug("iterating through the connection documents");
                {
                    doc = cnview.GetFirstDocument();

                    while (doc != null)
                    {
                        // AliasName becomes the key and the long server name the value.
                        serverName = NotesItemHelper.GetFirstItemText(doc, "AliasName");
                        serverNameLong = NotesItemHelper.GetFirstItemText(doc, "Servername");
                        if (string.IsNullOrEmpty(serverNameLong))
                        {
                            // Documents without a Servername item fall back to the Connection
                            // item.
                            serverNameLong = NotesItemHelper.GetFirstItemText(doc, "Connection");
                        }
                        trace.Debug("got connection: {0}-{1}", serverName, serverNameLong);

                        // Entries with either part empty are dropped, and for duplicate aliases
                        // the first document wins, e.g. two documents for alias HUB keep the first
                        // server name.
                        if (!string.IsNullOrEmpty(serverName) && !string.IsNullOrEmpty(serverNameLong) && !result.ContainsKey(serverName))
                        {
                            result.Add(serverName, serverNameLong);
                        }
                        // The next document is taken before the current one is released, because
                        // GetNextDocument needs the current document as its position.
                        NotesDocument nextDoc = cnview.GetNextDocument(doc);
                        Marshal.ReleaseComObject(doc);
                        doc = nextDoc;
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are only logged, so the caller gets whatever entries were read before the
                // failure.
                trace.Warn("Could not read connection map: {0}", ex.Message);
            }
            finally
            {
                // The view and database COM objects are released on every path, including the
                // early null returns.
                if (cnview != null) { Marshal.ReleaseComObject(cnview); };
                if (db != null) { Marshal.ReleaseComObject(db); };
            }

            return result;

        }

        public static Dictionary<string, string> GetCachedServerConnectionMap(NotesSession session, Core.Configuration configuration)
        {

            trace.Debug("Get all users");
            return MutexLocker.LockAndExecute(
                () =>
                {
                    // The dictionary cache is labelled with a type name and loaded from storage
                    // before the check.
                    var dictCache = new InternalDictionaryCache(configuration, MethodInfo.GetCurrentMethod().ReflectedType.ToString());
                    dictCache.Load();
                    // A non-empty cached map is returned without touching Notes.
                    if (dictCache.Items.Count > 0)
                    {
                        trace.Debug("returing cached connection map");
                        return dictCache.Items;
                    }
                    trace.Debug("getting connection map");
                    var result = NotesUserService.ReadConnectionMap(session, configuration);

                    // A null map leaves the loaded, empty Items in place, so an empty cache is
                    // saved and the next call reads Notes again.
                    if (result != null)
                    {
                        dictCache.Items = result;
                    }

                    dictCache.Save();
                    // The result can be null when the connection database or its Aliases view is
                    // missing, so callers must handle null.
                    return result;
                },
                MutexNames.NotesDatabaseAccess
            );
        }


        public List<UserConfiguration> GetUserList(NotesSession session)
        {
            var result = new List<UserConfiguration>();
            if (session == null)
            {
                session = GetNotesSession(_configuration);
            }
            // A null view, from an unset NotesUserView, gives an empty list rather than an error.
            NotesView view = GetUserView(_configuration, session);
            if (view != null)
            {
                {
                    NotesDocument doc = view.GetFirstDocument();
                    while (doc != null)
                    {
                        // No connection map is passed, so BaseArchivePath uses the raw MailServer
                        // value; documents that are not Person forms come back null and are
                        // skipped.
                        var user = GetUserConfiguration(_configuration, session, doc);
                        if (user != null)
                        {
                            result.Add(user);
                        }
                        // Next before release, as in ReadConnectionMap.
                        NotesDocument nextDoc = view.GetNextDocument(doc);
                        Marshal.ReleaseComObject(doc);
                        doc = nextDoc;
                    }
                }

                Marshal.ReleaseComObject(view);
            }
            return result;
        }

        public List<UserConfiguration> GetResourceList(NotesSession session)
        {
            List<UserConfiguration> result = new List<UserConfiguration>();
            if (session == null)
            {
                session = GetNotesSession(_configuration);
            }

            // Without a resource database no views are read and the list is empty.
            if (!String.IsNullOrEmpty(_configuration.NotesResourceDatabase))
            { //resource views
                // Each configured view is walked in turn; a resource shown in two views is added
                // twice, since duplicates are not removed.
                foreach (var viewName in _configuration.NotesResourceViews)
                {
                    {
                        // The resource database is looked up again for every view name.
                        var view = GetResourceView(_configuration, session, viewName);
                        if (view != null)
                        {
                            {
                                NotesDocument doc = view.GetFirstDocument();
                                while (doc != null)
                                {
                                    var user = GetResourceConfiguration(_configuration, session, doc);
                                    if (user != null)
                                    {
                                        result.Add(user);
                                    }
                                    NotesDocument nextDoc = view.GetNextDocument(doc);
                                    Marshal.ReleaseComObject(doc);
                                    doc = nextDoc;
                                }
                            }
                            Marshal.ReleaseComObject(view);

                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the configured user view from the user directory
        /// </summary>
        /// <returns>The user view or null if none is configured</returns>
        public static NotesView GetUserView(Core.Configuration configuration, NotesSession session)
        {
            // the view is not configured
            if (String.IsNullOrEmpty(configuration.NotesUserView))
                return null;
            trace.Debug("get view from {0} in database {1}", configuration.NotesServerAddress, configuration.NotesUserDatabase);
            // The database is looked up on the configured server; false means it is not created if
            // absent.
            NotesDatabase db = session.GetDatabase(configuration.NotesServerAddress, configuration.NotesUserDatabase, false);

            if (db == null)
            {
                // A missing directory is an error, while a missing view below is returned as null.
                throw new NotesExporterException("can not load directory");
            }

            NotesView view = db.GetView(configuration.NotesUserView);
            return view;
        }

        public static NotesView GetResourceView(Core.Configuration configuration, NotesSession session, string viewName)
        {
            // the view is not configured
            if (String.IsNullOrEmpty(viewName) || String.IsNullOrEmpty(configuration.NotesResourceDatabase))
                return null;

            // Same lookup as the user view, but on the resource database.
            NotesDatabase db = session.GetDatabase(configuration.NotesServerAddress, configuration.NotesResourceDatabase, false);

            if (db == null)
            {
                throw new NotesExporterException("can not resource load directory");
            }

            NotesView view = db.GetView(viewName);
            return view;
        }

        public static UserConfiguration GetResourceConfiguration(Core.Configuration configuration, NotesSession session, NotesDocument doc)
        {
            UserConfiguration result;

            string notesCalendarResourceType = NotesItemHelper.GetFirstItemText(doc, "ResourceType");
            // Only documents whose ResourceType is exactly Calendar, with case sensitive, become
            // resources; others give null.
            if (String.IsNullOrEmpty(notesCalendarResourceType) || !notesCalendarResourceType.Equals("Calendar"))
                return null;

            if (trace.IsTraceEnabled)
            {
                NotesItemHelper.ReadItemsToDictionary(configuration, doc, "Notes Database");
            }

            //its a calendar resource
            String resourceName = NotesItemHelper.GetFirstItemText(doc, "ResourceName");
            String owner = NotesItemHelper.GetFirstItemText(doc, "ResourceOwner");
            String comment = NotesItemHelper.GetFirstItemText(doc, "Comment");
            // The mail field name comes from configuration, so resources and users are matched by
            // the same field.
            var email = NotesItemHelper.GetFirstItemText(doc, configuration.NotesExportMailField);

            trace.Debug(string.Format("value of resourceName: {0}", resourceName));
            trace.Debug(string.Format("value of owner: {0}", owner));
            trace.Debug(string.Format("value of comment: {0}", comment));
            trace.Debug(string.Format("value of email {0}", email));

            // Without an address the resource cannot be addressed in the target, so it is skipped.
            if (String.IsNullOrEmpty(email))
            {
                trace.Warn(string.Format("invalid configuration"));
                return null;
            }
            // Resources migrate only their calendar; the family name joins owner and comment, e.g.
            // Facilities and Room 2 give "Facilities - Room 2".
            result = new UserConfiguration(configuration)
            {
                GivenName = resourceName,
                FamilyName = owner + " - " + comment,
                ObjectType = UserType.Resource,
                ExportObjectType = UserType.Resource,
                ProcessUser = true,
                ProcessMail = false,
                ProcessCalendar = true,
                ProcessContacts = false
                ,
                Password = PasswordGenerator.Generate(10)
            };


            // The address is parsed as a Notes name so its abbreviated and common forms can be
            // read.
            NotesName notesName = session.CreateName(email, "");
            if (notesName == null)
            {
                trace.Warn(string.Format("invalid configuration"));
                return null;
            }
            result.ExportName = (notesName.Abbreviated);

            // The common name is lowercased before the domain is removed, so a NotesExportDomain
            // with capital letters never matches.
            result.ImportName = String.IsNullOrEmpty(configuration.NotesExportDomain) ? notesName.Common.ToLowerInvariant() : notesName.Common.ToLowerInvariant().Replace(configuration.NotesExportDomain, String.Empty);
            if (!String.IsNullOrEmpty(email))
            {
                //add also the display name
                string[] emails = email.Split(';');
                // Only the first ';'-separated address is used, followed by its abbreviated Notes
                // name, e.g. "a@x;b@x" gives "a@x;" plus the abbreviated form of a@x.
                result.ObjectRef = emails[0];
                string abbreviated = null;
                notesName = session.CreateName(result.ObjectRef, "");
                if (notesName != null)
                {
                    abbreviated = notesName.Abbreviated;
                }
                if (abbreviated != null)
                {
                    result.ObjectRef = result.ObjectRef + ";" + abbreviated;
                }
            }
            trace.Debug("object reference is: {0}", result.ObjectRef);
            return result;
        }


        /// <summary>
        /// Builds a user configuration from a Notes document
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="session"></param>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static UserConfiguration GetUserConfiguration(Core.Configuration configuration, NotesSession session, NotesDocument doc, Dictionary<string, string> connectionMap = null)
        {

            string notesConnection;
            UserConfiguration result;
            StringBuilder objectRefBuilder;
            string exportMailFile, mailInternetAddress;
            string givenName, familyName, mailServer,
                originalEmail, lotusImportName;
            NotesName notesName;

            string notesDocType = NotesItemHelper.GetFirstItemText(doc, "Form");
            // Only documents with Form exactly Person are users; all others give null.
            if (String.IsNullOrEmpty(notesDocType) || !notesDocType.Equals("Person"))
                return null;

            // The $Connections item supplies the name used for the Domino login at the export
            // side.
            notesConnection = NotesItemHelper.GetFirstItemText(doc, "$Connections");

            if (trace.IsTraceEnabled)
            {
                NotesItemHelper.ReadItemsToDictionary(configuration, doc, "Notes Database");
            }

            originalEmail = NotesItemHelper.GetFirstItemText(doc, configuration.NotesExportMailField);
            String internetAddress = NotesItemHelper.GetFirstItemText(doc, "InternetAddress");
            lotusImportName = NotesItemHelper.GetFirstItemText(doc, configuration.NotesImportNameField);


            givenName = (NotesItemHelper.GetFirstItemText(doc, "FirstName"));
            familyName = (NotesItemHelper.GetFirstItemText(doc, "LastName"));
            mailServer = NotesItemHelper.GetFirstItemText(doc, "MailServer");
            exportMailFile = NotesItemHelper.GetFirstItemText(doc, "TargetMailFile");
            // The whole MailAddress item text is read, which is split on ';' below.
            mailInternetAddress = NotesItemHelper.GetItemText(doc, "MailAddress");


            result = new UserConfiguration(configuration)
            {
                GivenName = givenName,
                FamilyName = familyName,
                ObjectType = UserType.User,
                ExportObjectType = UserType.User,
                ProcessUser = true,
                ProcessMail = true,
                ProcessCalendar = true,
                ProcessContacts = true,
                Password = PasswordGenerator.Generate(10),
                OriginalEmail = originalEmail.ToLowerInvariant(),
            };

            //the notes Domino username that can be used for login
            notesName = session.CreateName(notesConnection, string.Empty);
            // ExportName is the abbreviated form of the $Connections name.
            result.ExportName = (notesName.Abbreviated);

            if (!string.IsNullOrEmpty(lotusImportName))
            {
                // An import name field, when filled, wins over InternetAddress; only its part
                // before the address separator is kept.
                result.ImportName = StringUtil.GetEmailNamePart(lotusImportName.ToLowerInvariant());
            }
            else
            {
                // With no import name field, the name part of InternetAddress is used. A missing
                // InternetAddress is read as an empty string, so the import name stays empty.
                result.ImportName = StringUtil.GetEmailNamePart(internetAddress.ToLowerInvariant()); ;
            }

            if (!String.IsNullOrEmpty(exportMailFile))
            {
                // MailServer is replaced by its long name only when a connection map was given and
                // holds that alias.
                if (connectionMap != null && !string.IsNullOrEmpty(mailServer) && connectionMap.ContainsKey(mailServer))
                {
                    mailServer = connectionMap[mailServer];
                }
                result.BaseArchivePath = (String.IsNullOrEmpty(mailServer) ? configuration.NotesServerAddress : mailServer) + "!!" + exportMailFile;
            }

            if (!String.IsNullOrEmpty(mailInternetAddress))
            {
                //add also the display name
                string[] mailInternetAddresses = mailInternetAddress.Split(';');
                // The separator starts empty so the result has no leading ';'.
                string last = String.Empty;
                objectRefBuilder = new StringBuilder();
                // Each address adds itself, then "address=importname" when an import name exists,
                // then its abbreviated Notes name and "alias=importname", e.g. "a@x" with import
                // name jdoe and alias A gives "a@x;a@x=jdoe;A;A=jdoe".
                foreach (string address in mailInternetAddresses)
                {
                    objectRefBuilder.Append(last);
                    objectRefBuilder.Append(address);
                    if (!String.IsNullOrEmpty(lotusImportName))
                    {
                        objectRefBuilder.Append(";" + address + "=" + lotusImportName);
                    }

                    //add also for extended format
                    string alias = null;
                    notesName = session.CreateName(address, "");
                    if (notesName != null)
                    {
                        alias = notesName.Abbreviated;
                    }
                    if (alias != null)
                    {
                        objectRefBuilder.Append(";" + alias);
                        objectRefBuilder.Append(";" + alias + "=" + lotusImportName);
                    }
                    // From the second address on, each group is preceded by ';'.
                    last = ";";
                }
                // Without a MailAddress item, ObjectRef is left unset.
                result.ObjectRef = objectRefBuilder.ToString();
            }
            return result;
        }
        #endregion
    }
}
