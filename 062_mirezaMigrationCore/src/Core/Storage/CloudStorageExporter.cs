using mireza.Common;
using mireza.Common.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NLog;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace mireza.Migration.Core.Storage
{
    /// <summary>
    /// Implements rules and logic for exporting User objects <see cref="CloudStorageObject"/> from the cloud 
    /// </summary>
    public abstract partial class CloudStorageExporter
    {
        private readonly static Logger _logger;

        /// <summary>
        /// The core configuration
        /// </summary>
        protected readonly Configuration _configuration;

        /// <summary>
        /// The user configuration
        /// </summary>
        protected readonly UserConfiguration _userConfiguration;

        /// <summary>
        /// The user statistics
        /// </summary>
        protected readonly IUserStatistics _userStatistics;

        /// <summary>
        /// The storage service for working and interfacing with the cloud
        /// </summary>
        protected readonly ICloudStorageService _storageService;

        /// <summary>
        /// A hybrid set of processed sources
        /// </summary>
        protected HybridSet<string> _exportedIds;

        /// <summary>
        /// The Init has been called
        /// </summary>
        protected bool _init;

        /// <summary>
        /// The export type
        /// </summary>
        protected readonly StorageObjectType _objectType;

        /// <summary>
        /// The full import user identifier name (Email)
        /// </summary>
        protected readonly string _importUserId;
        /// <summary>
        /// The full export user identifier name (Email)
        /// </summary>
        protected readonly string _exportUserId;

        /// <summary>
        /// The Export domain name
        /// </summary>
        protected readonly string _exportDomainName;

        /// <summary>
        /// The export user identifier suffix
        /// </summary>
        protected readonly string _exportUserIdSuffix;

        /// <summary>
        /// _loggerName is declared elsewhere in this partial class and must be initialised before
        /// this static constructor runs.
        /// </summary>
        private static readonly string _loggerName = nameof(CloudStorageExporter);

        static CloudStorageExporter()
        {
            CloudStorageExporter._logger = LogManager.GetLogger(CloudStorageExporter._loggerName);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CloudStorageExporter"/> class.
        /// </summary>
        /// <param name="configuration">The core configuration.</param>
        /// <param name="userConfiguration"></param>
        /// <param name="userStatistics">The user statistics tracking object.</param>
        /// <param name="storageService">The storage service for working and interfacing with the cloud.</param>
        /// <param name="objectType">Type of the export.</param>
        /// <exception cref="System.ArgumentNullException">
        /// config can not be null - config
        /// or
        /// storageService can not be null - storageService
        /// </exception>
        protected CloudStorageExporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics, ICloudStorageService storageService, StorageObjectType objectType)
        {
            ThrowIf.Argument.IsNull<Configuration>(configuration, "config can not be null");
            ThrowIf.Argument.IsNull<UserConfiguration>(userConfiguration, "userConfiguration can not be null");
            ThrowIf.Argument.IsNull<IUserStatistics>(userStatistics, "userStatistics can not be null");
            ThrowIf.Argument.IsNull<ICloudStorageService>(storageService, "storageService can not be null");
            _configuration = configuration;
            _userConfiguration = userConfiguration;
            _importUserId = userConfiguration.ImportName;
            _exportUserId = userConfiguration.ExportName;
            _exportDomainName = configuration.ExportDomain;
            // Holds "@" plus the export user name; FixInternalObects strips it from stored ids
            // before the import user is appended.
            _exportUserIdSuffix = $"@{_exportUserId}";
            _userStatistics = userStatistics;
            _storageService = storageService;
            _objectType = objectType;
        }

        /// <summary>
        /// Initializes the storage service if it has not alread bee called.
        /// </summary>
        public virtual void Init()
        {
            // Not thread safe: two threads entering together could both call the service's Init.
            if (!_init)
            {
                _storageService.Init();
                _init = true;
            }
        }
        
        /// <summary>
        /// Gets the object from meta data.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="objectName">Name of the object.</param>
        /// <returns></returns>
        protected T GetObjectFromMetadata<T>(string objectName)
        {
            // Empty or null names are rejected before any download.
            ThrowIf.Argument.IsEmpty(objectName, "objectName can not be null");
            T t = default(T);
            try
            {
                _logger.Debug("Get Object from metadata: {0}, {1}", (object)objectName, (object)typeof(T).Name);
                using (Stream stream = _storageService.DownloadObject(objectName, StreamType.Data, (string)null).Stream)
                {
                    t = _storageService.CreateInternalObjectFromJsonMetaDataStream<T>(stream, _importUserId);
                    if ((object)t != null)
                    {
                        // Only these two kinds have their ids and user rebound to the import user;
                        // other types are returned as deserialised.
                        if ((object)t is InternalBase)
                            this.FixInternalObects((object)t as InternalBase);
                        else if ((object)t is CloudStorageMailMetadata)
                            this.FixInternalObects((object)t as CloudStorageMailMetadata);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error reading metadata: {0}", (object)objectName);
                throw;
            }
            return t;
        }

        /// <summary>
        /// Gets the repeating item content.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cloudStorageObject">The cloud storage object.</param>
        /// <param name="item">The item.</param>
        protected void GetRepeatingItemContent<T>(InternalCloudStorageObject cloudStorageObject, T item) where T : InternalRepeatingItem, IRepeatingItem, IHasAttachments
        {
            string refObjectName = cloudStorageObject.GetRefObjectName();
            using (Stream contentStream = _storageService.DownloadObject(refObjectName, StreamType.Data, (string)null).Stream)
            {
                // Rewound before each reader because the same stream is read twice, first as iCal
                // text and then for attachments. The reader's leaveOpen argument is true, so
                // disposing it keeps the stream open. The stream must be seekable.
                contentStream.Seek(0L, SeekOrigin.Begin);
                using (StreamReader streamReader = new StreamReader(contentStream, Encoding.UTF8, true, 1024, true))
                {
                    string calendarItem = streamReader.ReadToEnd();
                    _logger.Debug("Calendar Item:{0}", item.Id);
                    ICalParser iCalParser = new ICalParser(_configuration, _userConfiguration, (IRepeatingItem)item, item.Id);
                    // Appointments are parsed as events; every other repeating item is parsed as a
                    // to-do.
                    if ((object)item is InternalAppointment)
                        iCalParser.ParseICalEvent(calendarItem);
                    else
                        iCalParser.ParseICalTodo(calendarItem);
                }
                contentStream.Seek(0L, SeekOrigin.Begin);
                new ICalProcessor().SetAttachmentsFromStream(contentStream, (InternalRepeatingItem)item);
            }
        }

        /// <summary>
        /// Builds the identifier with user identifier.
        /// </summary>
        /// <param name="id">The Id</param>
        /// <returns></returns>
        protected string BuildIdWithUserId(string id)
        {
            // Example: id "abc" with import user "u" gives "abc@u".
            return (id + $"@{_importUserId}");
        }

        /// <summary>
        /// Sets the document location properties.
        /// </summary>
        /// <param name="document">The document.</param>
        protected void SetDocumentLocationProperties(InternalDocument document)
        {
            ThrowIf.Argument.IsNull<InternalDocument>(document, "document can not be null");
            // An existing location is kept; the storage service fills it only when it is null or
            // empty.
            if (string.IsNullOrEmpty(document.CloudStorageOriginalLocation))
            {
                _storageService.SetDocumentLocationProperties(document);
            }
        }

        private void FixInternalObects(InternalBase document)
        {
            // Example: with export user "x", id "abc@x" becomes "abc", then "abc@i" for import
            // user "i". An id without the suffix only gains the new one.
            string trimmedId = StringUtil.TrimFromEnd(document.Id, _exportUserIdSuffix);
            document.Id = BuildIdWithUserId(trimmedId);
            document.UserId = _importUserId;
            document.SetConfiguration(_configuration);
            InternalTask internalTask = document as InternalTask;
            // Task parents are remapped the same way so parent links stay valid under the import
            // user.
            if (internalTask != null && !string.IsNullOrEmpty(internalTask.ParentId))
            {
                string trimmedParentId = StringUtil.TrimFromEnd(internalTask.ParentId, _exportUserIdSuffix);
                internalTask.ParentId = BuildIdWithUserId(trimmedParentId);
            }
        }

        private void FixInternalObects(CloudStorageMailMetadata document)
        {
            string trimmedId = StringUtil.TrimFromEnd(document.Id, _exportUserIdSuffix);
            document.Id = BuildIdWithUserId(trimmedId);
            document.UserId = _importUserId;
        }
    }
}
