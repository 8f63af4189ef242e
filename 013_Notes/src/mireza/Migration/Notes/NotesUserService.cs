/*
 * Reads people and room resources from a Notes directory through the Domino COM API and turns each
 * qualifying document into a UserConfiguration for migration. GetAllUsers opens a session, walks
 * the configured user view, then each configured resource view, and GetAllUsersCached puts that
 * behind a named mutex and stores every result as a JSON row, so later calls read the database
 * rather than Notes. A separate static path builds a server map from the ($Connections) view of
 * names.nsf and caches it the same way, and GetUserConfiguration can take that map to rewrite mail
 * server names. The document loops fetch the next document before releasing the current COM
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using mireza.Common;
using Domino;
using mireza.Common.Database;
using mireza.Migration.Core;

using NLog;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.InteropServices;

namespace mireza.Migration.Notes
{
    /// <summary>
    /// Holds one Configuration and one cache accessor per instance; the static members take the
    /// Configuration and session as arguments, so they can run without an instance.
    /// </summary>
    public class NotesUserService
    {
        private static Logger log = LogManager.GetLogger("NotesUserService");
        /// <summary>
        /// Supplies the Notes admin password, server address, database and view names, and the
        /// import name field read by every method here.
        /// </summary>
        private readonly Configuration currentConfiguration;
        /// <summary>
        /// Cache accessor bound to InternalObjectCache rows of the user collection type; only
        /// GetAllUsersCached uses it.
        /// </summary>
        private readonly IDbAccess dbAccess;

        public const int NotesMutexWaitTime = 60000;
        public const int NotesMutexMaxWaitTime = 300000;

        public NotesUserService(Core.Configuration configuration)
        {
            this.currentConfiguration = configuration;
            // Binds the accessor to the InternalObjectCache type and the user collection name, so
            // the reads and bulk inserts below work on those rows.
            dbAccess = DbAccessFactory.Create(
                this.currentConfiguration,
                typeof(InternalObjectCache),
                InternalObjectCache.UserCollection,
                true,
                false
                );
        }

        /// <summary>
        /// Reads people first and then resources on one new session. A failure while reading people
        /// always propagates; throwException only decides whether a resource failure is rethrown or
        /// logged, in which case the people alone are returned.
        /// </summary>
        public List<mireza.Migration.Core.UserConfiguration> GetAllUsers(bool throwException = true)
        {
            var ret = new List<Core.UserConfiguration>();

            // The session is created on every call and isn't released here, so each call starts a
            // fresh Notes session.
            NotesSession session = createSession(this.currentConfiguration);
            ret = GetUserList(session);

            log.Debug(String.Format("GetUserList:{0}", ret.Count));


            try
            {
                List<UserConfiguration> listResources = GetResourceList(session);
                log.Debug(String.Format("GetResourceList:{0}", listResources.Count));
                ret.AddRange(listResources);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Error GetResourceList:" + ex.Message);
                if (throwException)
                    throw;
            }

            return ret;
        }

        /// <summary>
        /// Runs under a mutex keyed by the user collection name, so concurrent callers don't both
        /// read Notes and insert duplicate rows. Any existing row short-circuits the Notes read,
        /// and nothing in this method refreshes or removes rows once they exist.
        /// </summary>
        public List<mireza.Migration.Core.UserConfiguration> GetAllUsersCached()
        {
            return MutexLocker.LockAndExecute<List<mireza.Migration.Core.UserConfiguration>>
            (
                () =>
                {
                    log.Debug("GetAllUsersCached MutexLocker Start");
                    List<InternalObjectCache> cachedUsers = dbAccess.GetObjects<InternalObjectCache>(
                        new Dictionary<string, object> { { nameof(InternalObjectCache.ObjectType), InternalObjectCache.UserCollection } }
                        );
                    // Only the presence of rows is tested, not their count against the directory,
                    // so a partial cache is returned as it stands.
                    if (cachedUsers.Count > 0)
                    {
                        log.Debug(String.Format("GetAllUsersCached Using Cache with {0} records", cachedUsers.Count));
                        // Each cached row holds one serialized UserConfiguration in Value, written
                        // by the insert further down.
                        return cachedUsers.Select(u => JsonConvert.DeserializeObject<UserConfiguration>(u.Value)).ToList();
                    }

                    log.Debug("GetAllUsersCached Getting the user from Notes");
                    // A failure reading resources caches nothing and returns the people alone, so a
                    // later call reads the directory again.
                    List<mireza.Migration.Core.UserConfiguration> users;
                    try
                    {
                        users = GetAllUsers(true);
                    }
                    catch (Exception ex)
                    {
                        log.Warn(ex, "GetAllUsersCached users are not cached: " + ex.Message);
                        // This second call reads the people again from scratch and swallows
                        // resource errors; an error reading people still escapes the lock to the
                        // caller.
                        return GetAllUsers(false);
                    }

                    // One cache row per user, with the whole UserConfiguration serialized to JSON;
                    // GetAllUsersCached later turns each row back into a UserConfiguration.
                    List<InternalObjectCache> cachedUsersToInsert = users.Select
                        (
                            u => new InternalObjectCache(this.currentConfiguration, InternalObjectCache.UserCollection)
                            {
                                Value = JsonConvert.SerializeObject(u)
                            }
                        ).ToList();

                    // BulkInsert takes plain dictionaries, so each cache object is converted
                    // through AsDictionary first.
                    List<Dictionary<string, object>> newCachedUsers = cachedUsersToInsert.Select(u => (Dictionary<string, object>)u.AsDictionary()).ToList();
                    // With zero users nothing is inserted, so the next call finds no rows and
                    // reads Notes again.
                    dbAccess.BulkInsert(newCachedUsers);

                    log.Debug(String.Format("GetAllUsersCached MutexLocker End. Return {0} Users", cachedUsersToInsert.Count));
                    return users;
                },
                InternalObjectCache.UserCollection
            );
        }


        /// <summary>
        /// Initializes with the configured admin password and turns off MIME conversion, so MIME
        /// items aren't converted to rich text when read through this session.
        /// </summary>
        private static Domino.NotesSession createSession(Configuration configuration)
        {
            NotesSession currentSession = new NotesSessionClass();
            currentSession.Initialize(configuration.NotesAdminPassword);
            currentSession.ConvertMime = false;
            return currentSession;
        }

        /// <summary>
        /// Walks the ($Connections) view of the local names.nsf (empty server name) and maps each
        /// ConnectionServer item to its Domain item, with case-insensitive keys. Returns null when
        /// the database or view is missing, but after an exception returns whatever entries were
        /// read so far.
        /// </summary>
        internal static Dictionary<string, string> BuildConnectionMap(NotesSession session, Configuration configuration)
        {
            NotesDatabase db = null;
            NotesView view = null;
            Dictionary<string, string> map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                if (session == null)
                {
                    // A session created here isn't released by this method.
                    session = createSession(configuration);
                }
                db = session.GetDatabase(String.Empty, "names.nsf", false);
                if (db == null)
                {
                    log.Warn("Null NotesDatabase returned");
                    return null;
                }

                log.Warn("Opening NotesDatabase");
                // GetDatabase may hand back an unopened database, so it is opened before the view
                // is requested.
                if (!db.IsOpen)
                {
                    log.Debug("DB Not Open");
                    db.Open();
                }

                view = db.GetView("($Connections)");
                if (view == null)
                {
                    log.Warn("Null Connections View returned");
                    return null;
                }

                log.Debug("Got ($Connections) View");
                NotesDocument doc = view.GetFirstDocument();
                while (doc != null)
                {
                    string email = NoteFieldReader.GetFirstItemText(doc, "ConnectionServer");
                    string server = NoteFieldReader.GetFirstItemText(doc, "Domain");
                    // Falls back to a lowercase item name when the first read of Domain yields
                    // nothing.
                    if (String.IsNullOrEmpty(server))
                    {
                        server = NoteFieldReader.GetFirstItemText(doc, "domain");
                    }
                    log.Debug("email:{0} Server:{1}", email, server);

                    // Entries need both values; for a repeated key, compared ignoring case, the
                    // first document read wins and later ones are dropped.
                    if (!(String.IsNullOrEmpty(email) || String.IsNullOrEmpty(server)))
                    {
                        if (!map.ContainsKey(email))
                        {
                            map.Add(email, server);
                        }
                    }
                    // The next document is fetched before the current one is released because
                    // GetNextDocument uses the current document as its position.
                    NotesDocument nextDoc = view.GetNextDocument(doc);
                    Marshal.ReleaseComObject(doc);
                    doc = nextDoc;
                }
            }
            catch (Exception ex)
            {
                log.Warn("Cannot get Connection Map:" + ex.Message);
            }
            finally
            {
                // The finally block releases the view and database on every exit, including the
                // early null returns and the exception path.
                if (view != null)
                {
                    Marshal.ReleaseComObject(view);
                }
                if (db != null)
                {
                    Marshal.ReleaseComObject(db);
                }
            }
            return map;
        }

        /// <summary>
        /// Returns the persisted map when it has any items; otherwise builds it from Notes, saves
        /// it and returns it, all under a mutex keyed by the server connection collection name.
        /// </summary>
        public static Dictionary<string, string> GetCachedServerConnectionMap(NotesSession session, Configuration configuration)
        {
            log.Debug("GetCachedServerConnectionMap MutexLocker Start");
            return MutexLocker.LockAndExecute<Dictionary<string, string>>
            (
                () =>
                {
                    InternalDictionaryCache cachedDict = new InternalDictionaryCache(configuration, InternalDictionaryCache.ServerConnectionCollection);
                    cachedDict.Load();
                    // An empty saved map counts as a miss, so an empty directory result is rebuilt
                    // on every call.
                    if (cachedDict.Items.Count > 0)
                    {
                        log.Debug("GetCachedServerConnectionMap Using Cache");
                        return cachedDict.Items;
                    }
                    log.Debug("GetCachedServerConnectionMap Not Using Cache");
                    Dictionary<string, string> map = BuildConnectionMap(session, configuration);
                    if (map != null)
                    {
                        // On a null build result Items keeps what Load gave (empty here), Save
                        // still runs, and the caller receives null.
                        cachedDict.Items = map;
                    }
                    cachedDict.Save();
                    return map;
                }
                , InternalDictionaryCache.ServerConnectionCollection
            );
        }

        /// <summary>
        /// Walks the configured user view and keeps every document that GetUserConfiguration turns
        /// into a user. No connection map is passed, so BaseArchivePath uses the raw MailServer
        /// value; a missing view yields an empty list.
        /// </summary>
        public List<mireza.Migration.Core.UserConfiguration> GetUserList(NotesSession session)
        {
            List<mireza.Migration.Core.UserConfiguration> users = new List<mireza.Migration.Core.UserConfiguration>();
            if (session == null)
            {
                session = createSession(this.currentConfiguration);
            }

            NotesView userView = GetUserView(this.currentConfiguration, session);
            if (userView != null)
            {
                NotesDocument userDoc = userView.GetFirstDocument();
                while (userDoc != null)
                {
                    mireza.Migration.Core.UserConfiguration user = GetUserConfiguration(this.currentConfiguration, session, userDoc);
                    if (user != null)
                    {
                        users.Add(user);
                    }

                    NotesDocument nextUserDoc = userView.GetNextDocument(userDoc);
                    Marshal.ReleaseComObject(userDoc);
                    userDoc = nextUserDoc;
                }
                // The view is released only after the loop; any exception inside the loop
                // propagates with the view and current document still held.
                Marshal.ReleaseComObject(userView);
            }
            return users;
        }

        /// <summary>
        /// Runs only when a resource database is configured, and walks each configured resource
        /// view in turn. Documents listed in more than one view are added once per view, as no
        /// duplicate check is made.
        /// </summary>
        public List<mireza.Migration.Core.UserConfiguration> GetResourceList(NotesSession session)
        {
            List<mireza.Migration.Core.UserConfiguration> users = new List<mireza.Migration.Core.UserConfiguration>();
            if (session == null)
            {
                session = createSession(this.currentConfiguration);
            }

            if (!String.IsNullOrEmpty(this.currentConfiguration.NotesResourceDatabase))
            {
                foreach (string viewName in this.currentConfiguration.NotesResourceViews)
                {
                    // Each call opens the resource database again through GetResourceView; empty
                    // view names yield null and are skipped.
                    NotesView resourceView = GetResourceView(this.currentConfiguration, session, viewName);
                    if (resourceView != null)
                    {
                        NotesDocument resourceDoc = resourceView.GetFirstDocument();
                        while (resourceDoc != null)
                        {
                            mireza.Migration.Core.UserConfiguration resource = GetResourceConfiguration(this.currentConfiguration,
                                                                           session, resourceDoc);
                            if (resource != null)
                            {
                                users.Add(resource);
                            }

                            NotesDocument nextUserDoc = resourceView.GetNextDocument(resourceDoc);
                            Marshal.ReleaseComObject(resourceDoc);
                            resourceDoc = nextUserDoc;
                        }
                        Marshal.ReleaseComObject(resourceView);
                    }
                }
            }
            return users;
        }

        /// <summary>
        /// Returns null when no user view name is configured, so GetUserList yields an empty list.
        /// A missing database stops the export with ExportStopException; a missing view comes back
        /// as null for the caller to check.
        /// </summary>
        public static NotesView GetUserView(Configuration configuration, NotesSession session)
        {
            if (String.IsNullOrEmpty(configuration.NotesUserView))
                return null;

            log.Debug(string.Format("Open:{0} {1}",configuration.NotesServerAddress, configuration.NotesUserDatabase));

            NotesDatabase mailDatabase = session.GetDatabase(configuration.NotesServerAddress, configuration.NotesUserDatabase, false);

            if (mailDatabase == null)
            {
                throw new ExportStopException("get null value from session.GetDatabase");
            }

            return mailDatabase.GetView(configuration.NotesUserView);
        }

        /// <summary>
        /// Same contract as GetUserView for the resource database: null for an empty view name or
        /// no database configured, ExportStopException when the database can't be obtained.
        /// </summary>
        public static NotesView GetResourceView(Configuration configuration, NotesSession session, String viewName)
        {
            if (String.IsNullOrEmpty(viewName) ||
                String.IsNullOrEmpty(configuration.NotesResourceDatabase))
            {
                return null;
            }

            NotesDatabase resourceDatabase = session.GetDatabase(configuration.NotesServerAddress
                                                          , configuration.NotesResourceDatabase
                                                          , false);

            if (resourceDatabase == null)
            {
                throw new ExportStopException("get null value from GetResourceView");
            }

            return resourceDatabase.GetView(viewName);
        }


        /// <summary>
        /// Builds a resource only from documents whose Form is exactly "Room" (ordinal,
        /// case-sensitive) and that have a LongFullName. It is set up for calendar processing only,
        /// with a generated password.
        /// </summary>
        public static UserConfiguration GetResourceConfiguration(Configuration configuration, NotesSession session, NotesDocument doc)
        {
            string form = NoteFieldReader.GetFirstItemText(doc, "Form");
            if (String.IsNullOrEmpty(form) ||
                !form.Equals("Room"))//resource
            {
                return null;
            }

            if (log.IsTraceEnabled)
            {
                // At trace level every item of the document is dumped before mapping, which helps
                // when the field names below don't match a given directory.
                NoteFieldReader.ReadItems(configuration, doc, "DumpNotesDocItem");
            }

            string FirstName = NoteFieldReader.GetFirstItemText(doc, "Building");
            string LastName = NoteFieldReader.GetFirstItemText(doc, "LocationOnSite");
            string State = NoteFieldReader.GetFirstItemText(doc, "Floor");
            string LongFullName = NoteFieldReader.GetFirstItemText(doc, "LongFullName");

            log.Debug(String.Format("FirstName:{0}", FirstName));
            log.Debug(String.Format("LastName:{0}", LastName));
            log.Debug(String.Format("State:{0}", State));
            log.Debug(String.Format("LongFullName:{0}", LongFullName));

            if (String.IsNullOrEmpty(LongFullName))
            {
                log.Warn(String.Format("Skipping user as empty LongFullName:", new object[] { }));
                return null;
            }

            // FamilyName joins LocationOnSite and Floor with a hyphen: "East" and "3" give
            // "East-3", and an empty Floor still gives "East-".
            UserConfiguration resource = new UserConfiguration(configuration)
            {
                GivenName = FirstName,
                FamilyName = LastName + "-" + State,
                ObjectType = UserType.Resource,
                ExportObjectType = UserType.Resource,
                ProcessUser = true,
                ProcessMail = false,
                ProcessCalendar = true,
                ProcessContacts = false,
                Password = PasswordGenerator.Generate(10)
            };

            // ExportName is the abbreviated form of LongFullName; ImportName is its common part in
            // lowercase with every NotesSpace constant removed.
            Domino.NotesName objName = session.CreateName(LongFullName, String.Empty);
            if (objName == null)
            {
                log.Warn(string.Format("Skipping user as invalid username", new object[] { }));
                return null;
            }

            resource.ExportName = objName.Abbreviated;
            resource.ImportName = objName.Common.ToLowerInvariant().Replace(Core.Constants.NotesSpace, String.Empty);

            if (!String.IsNullOrEmpty(LongFullName))
            {
                // Only the first ';'-separated entry is kept: "A;B" becomes "A", and its
                // abbreviated form is appended after the Multival constant when CreateName
                // succeeds.
                string[] members = LongFullName.Split(';');
                string targetMember = members[0];
                resource.ObjectRef = targetMember;

                string targetMemberShortName = null;
                objName = session.CreateName(resource.ObjectRef, String.Empty);
                if (objName != null)
                {
                    targetMemberShortName = objName.Abbreviated;
                }
                if (targetMemberShortName != null)
                {
                    resource.ObjectRef = resource.ObjectRef + Core.Constants.Multival + targetMemberShortName;
                }
            }

            log.Debug(String.Format("objRef:{0}", resource.ObjectRef));

            return resource;
        }
        /// <summary>
        /// Builds a user only from documents whose Form is exactly "Person", enabling mail,
        /// calendar and contacts. The optional connection map rewrites MailServer before the
        /// archive path is built; GetUserList calls without it.
        /// </summary>
        public static UserConfiguration GetUserConfiguration(Configuration configuration, NotesSession session, NotesDocument doc, Dictionary<string,string> connectionMap=null)
        {
            string form = NoteFieldReader.GetFirstItemText(doc, "Form");
            if (String.IsNullOrEmpty(form) ||
                !form.Equals("Person"))//person
            {
                return null;
            }

            if (log.IsTraceEnabled)
            {
                NoteFieldReader.ReadItems(configuration, doc, "DumpNotesDocItem");
            }
            string mailServer = NoteFieldReader.GetFirstItemText(doc, "MailServer");

            string FirstName = NoteFieldReader.GetFirstItemText(doc, "FirstName");
            string LastName = NoteFieldReader.GetFirstItemText(doc, "LastName");
            string mail = NoteFieldReader.GetFirstItemText(doc, "InternetAddress");
            string mailFile = NoteFieldReader.GetFirstItemText(doc, "MailFile");
            string notesAddress = NoteFieldReader.GetFirstItemText(doc, "NotesAddress");
            // Unlike the other fields, all values of MailOwnerAccess are read, and they are split
            // on ';' further down.
            string MailOwnerAccess = NoteFieldReader.GetItemText(doc, "MailOwnerAccess");
            string Adminp = NoteFieldReader.GetFirstItemText(doc, "Adminp");


            // The item named by NotesImportNameField, when it has text, replaces InternetAddress
            // as the source of ImportName; both go through GetEmailNamePart in lowercase.
            string convertImportName = NoteFieldReader.GetFirstItemText(doc, configuration.NotesImportNameField);



            UserConfiguration users = new UserConfiguration(configuration)
            {
                GivenName = FirstName,
                FamilyName = LastName,

                ObjectType = UserType.User,
                ExportObjectType = UserType.User,
                ProcessUser = true, //only call this api if its a person
                ProcessMail = true,
                ProcessCalendar = true,
                ProcessContacts = true,
                Password = PasswordGenerator.Generate(10),
                OriginalEmail = mail.ToLowerInvariant()                
            };

            
            // ExportName comes from NotesAddress, not from the full name used for resources.
            Domino.NotesName notesName = session.CreateName(notesAddress, String.Empty);
            users.ExportName = notesName.Abbreviated;
            if (!String.IsNullOrEmpty(convertImportName))
            {
                users.ImportName = StringUtil.GetEmailNamePart(convertImportName.ToLowerInvariant());
                
            }
            else
            {
                users.ImportName = StringUtil.GetEmailNamePart(mail.ToLowerInvariant());                
            }

            // BaseArchivePath is set only when MailFile has text. With MailServer empty the
            // configured server address is used, so MailFile "mail\x.nsf" gives NotesServerAddress
            // + Win1 + "mail\x.nsf".
            if (!String.IsNullOrEmpty(mailFile))
            {
                if(connectionMap!=null && !string.IsNullOrEmpty(mailServer))
                {
                    // The lookup uses the map's own comparer; maps from BuildConnectionMap ignore
                    // case, and servers absent from the map are kept unchanged.
                    if(connectionMap.ContainsKey(mailServer))
                        mailServer = connectionMap[mailServer];
                }

                users.BaseArchivePath = (String.IsNullOrEmpty(mailServer) ?
                            configuration.NotesServerAddress
                            : mailServer) +
                            Core.Constants.Win1 + mailFile;                
            }

            // For each owner the reference gets the name, then name:Adminp when Adminp has text,
            // then the abbreviated name and abbreviated:Adminp. With M for Multival and C for
            // Colon, owner "N", abbreviation "A" and Adminp "P" give "N M N C P M A M A C P",
            // written without spaces.
            if (!String.IsNullOrEmpty(MailOwnerAccess))
            {
                string[] members = MailOwnerAccess.Split(';');
                string separator=string.Empty;
                StringBuilder objRef = new StringBuilder();

                foreach(string member in members)
                {
                    objRef.Append(separator);
                    objRef.Append(member);

                    if (!String.IsNullOrEmpty(Adminp))
                    {
                        objRef.Append(Core.Constants.Multival + member + Core.Constants.Colon + Adminp);
                    }

                    string targetMemberShortName = null;
                    
                    notesName = session.CreateName(member, String.Empty);
                    if (notesName != null)
                    {
                        targetMemberShortName = notesName.Abbreviated;
                    }
                    if (targetMemberShortName != null)
                    {
                        objRef.Append(Core.Constants.Multival + targetMemberShortName);

                        // This entry is appended even when Adminp is empty, ending in the Colon
                        // constant alone.
                        objRef.Append(Core.Constants.Multival + targetMemberShortName+ Core.Constants.Colon + Adminp);
                    }
                    // The separator stays empty for the first owner, so entries are joined by
                    // Multival with no leading one.
                    separator=Core.Constants.Multival;

                }

                users.ObjectRef = objRef.ToString();
            }

            
            return users;
        }        
    }
}

/// <summary>
/// Declared outside the namespace, so it is in the global namespace; takes a database, a document,
/// an item name and an AppointmentFactory and returns a bool.
/// </summary>
internal delegate bool DocumentFilter(NotesDatabase database, NotesDocument document, string itemName, AppointmentFactory factory);

/// <summary>
/// Global-namespace delegate that takes a document and an item name and returns an untyped object.
/// </summary>
internal delegate object AppointmentFactory(NotesDocument document, string itemName);

/// <summary>
/// Global-namespace delegate called with an open database and a path string, returning nothing.
/// </summary>
internal delegate void DatabaseProcessor(NotesDatabase database, string path);
