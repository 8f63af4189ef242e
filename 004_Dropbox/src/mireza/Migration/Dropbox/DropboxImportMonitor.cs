/*
 * Buffers the document and chat ids reported during an export and pushes them to Dropbox through a
 * DropboxMigrator. CheckImport and ProcessStoredIds share one lock. CheckImport hands full batches
 * of document ids to a background thread, and ProcessStoredIds waits for that thread and then
 * imports whatever is left on the caller's thread. Chat ids are never sent in batches; they are
 * bundled into a single conversation document only at the final flush. Worker errors go to
 * SetThreadException and are checked through CheckException before and after each step.
 */
using System;
using System.Collections.Generic;
using Dropbox.Api.Files;
using NLog;
using System.Threading;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using Polly;
using Task = System.Threading.Tasks.Task;

namespace mireza.Migration.Dropbox
{
  public class DropboxImportMonitor : MonitorBase, IImportMonitor
  {
    public DropboxImportMonitor(Configuration configuration)
    {
      _configuration = configuration;
    }

    private static readonly Logger _logger = LogManager.GetLogger("DropboxImportMonitor.cs");

    /// <summary>
    /// Must be called with the lock held by no other caller, since it shares the buffers with
    /// ProcessStoredIds. PreProcess runs on every call, but it builds the migrator only once.
    /// </summary>
    public void CheckImport(string id, long messageSize, UserStatistics statistics, MessageType messageType)
    {
      lock (_syncRoot)
      {
        CheckException();

        // this is testable code as it is allowed to pass dummy statistics and items
        PreProcess(statistics);

        switch (messageType)
        {
          case MessageType.REPORT_DOCUMENTS:
            _logger.Debug("Exported document count:{0}" , _exportedDocumentIds.Count);
            // With ProcessFolders false, the eleventh call sees ten buffered ids, submits those
            // ten and clears the buffer. It then adds its own id, which starts the next batch.
            // With ProcessFolders true, nothing is submitted here and every id waits for
            // ProcessStoredIds.
            if (!ProcessFolders && _exportedDocumentIds.Count >= 10)
            {                                                            
              _logger.Debug("Submitting Thread Count:{0}" , _exportedDocumentIds.Count);
              // offload execution to a separate thread to allow for exports to continue
              StartImportThread(statistics, new List<string>(_exportedDocumentIds), messageType, messageSize);
              _exportedDocumentIds.Clear();
            }

            _exportedDocumentIds.Add(id);
            break;
          
          // Chat ids only accumulate here; they are imported together in ProcessStoredIds.
          case MessageType.REPORT_CHATS:
            _exportedChatMessageIds.Add(id);
            break;
        }
      }
    }

    /// <summary>
    /// Joining the previous thread first means at most one import thread runs at a time. Each new
    /// batch therefore waits for the previous one to finish. Only the document type builds a thread
    /// body; CheckImport calls this only for documents.
    /// </summary>
    private void StartImportThread(UserStatistics statistics, List<string> documentIds, MessageType messageType, long messageSize)
    {
      // wait for the previous import thread before starting a new one
      JoinImportThread();
      CheckException();

      ThreadStart threadStart = null;

      if (messageType == MessageType.REPORT_DOCUMENTS)
      {
        _logger.Debug("Import Thread Document Count:{0}", documentIds.Count);
        threadStart = () => _dropboxImportProcessor.MigrateDocuments(documentIds,
          new ThreadExceptionCallback(SetThreadException), SourceStreamGetter, ProcessFolders);
      }

      _importThread = new Thread(threadStart) { Name = "DropboxImportThread" };
      _importThread.Start();
    }

    private DropboxMigrator _dropboxImportProcessor;

    public void PostProcess(UserStatistics statistics)
    {
    }

    /// <summary>
    /// Set after the first successful Init, so later PreProcess calls reuse the same migrator. If
    /// Init throws, this stays false and the next call tries again.
    /// </summary>
    private bool _isInitialised = false;

    /// <summary>
    /// Passing forceInitialise as false skips initialisation entirely, leaving the migrator as it
    /// is.
    /// </summary>
    public void PreProcess(UserStatistics statistics, bool forceInitialise = true)
    {
      if (!_isInitialised && forceInitialise)
      {
        Init(User, statistics);
        _isInitialised = true;
      }
    }

    /// <summary>
    /// Each call creates a new migrator and its folders, replacing any earlier one.
    /// </summary>
    public void Init(UserConfiguration user, UserStatistics statistics, bool isTestConnections = false)
    {
      _dropboxImportProcessor = new DropboxMigrator(_configuration, user,
        statistics, isTestConnections);

      _dropboxImportProcessor.InitializeFolders();
    }

    public void ProcessCalendar(UserStatistics statistics)
    {
    }

    public void ProcessContacts(UserStatistics statistics, bool systemAddressBook)
    {
    }

    public void ProcessGroup(InternalSystemGroup group, UserStatistics statistics)
    {
    }

    public void ProcessNotes(UserStatistics statistics)
    {
    }

    public void ProcessSharePointSite(UserStatistics statistics)
    {
    }

    public void ProcessSites(UserStatistics statistics)
    {
    }

    /// <summary>
    ///   Actually perform the push of data to Dropbox.
    ///   The method should be able to be run multiple times without duplicating data in the target domain.
    /// </summary>
    /// <param name="statistics"></param>
    /// <param name="messageType"></param>
    public void ProcessStoredIds(UserStatistics statistics, MessageType messageType, Dictionary<string, object> keyValues = null)
    {
      lock (_syncRoot)
      {
        // is there a exception thrown from the import thread?
        CheckException();

        // Wait for last Import thread to complete
        JoinImportThread();

        switch (messageType)
        {
          case MessageType.REPORT_DOCUMENTS:
            // The migrator is null when Init never completed. In that case the buffered document
            // ids are not cleared.
            if (_dropboxImportProcessor != null)
            {
              _logger.Debug("Final Import : Document count {0}", _exportedDocumentIds.Count);

              // Runs synchronously inside the lock, so the final batch is finished before this
              // method returns.
              _dropboxImportProcessor.MigrateDocuments(
                new List<string>(_exportedDocumentIds),
                new ThreadExceptionCallback(SetThreadException),
                SourceStreamGetter, ProcessFolders);

              // check for any exceptions in thread that was just run (it may error).
              CheckException();

              _exportedDocumentIds.Clear();
            }
            else
            {
              _logger.Warn("Service login failed skipping document migrations..");
            }

            break;

          case MessageType.REPORT_CHATS:
            _logger.Debug("Final Import : Conversation Thread Count {0}", _exportedChatMessageIds.Count);

            // keyValues is passed as the channel details. An empty dictionary fails the argument
            // checks before ProcessChatMessages enters its try block, so that exception reaches
            // the caller directly instead of going through the callback.
            ProcessChatMessages(statistics, keyValues, new List<string>(_exportedChatMessageIds), 
              new ThreadExceptionCallback(SetThreadException));

            // check for any exceptions in thread that was just run (it may error).
            CheckException();

            _exportedChatMessageIds.Clear();

            break;
        }
      }
    }

    public void ProcessTasks(UserStatistics statistics)
    {
    }

    public void ProcessUserItems(UserStatistics statistics)
    {
    }

    /// <summary>
    /// Called after the export finishes, so the migrator can flush its own queues. It does nothing
    /// if Init never ran.
    /// </summary>
    public void PostExportComplete(UserStatistics statistics)
    {
      if (_dropboxImportProcessor != null)
      {
        _dropboxImportProcessor.DrainQueues();
      }
    }

    /// <summary>
    /// Turns all given chat ids into one conversation file, writes it through DropboxFileExporter,
    /// saves the export record and asks the migrator to reprocess the new document. Failures inside
    /// the try block are logged and handed to the callback rather than thrown, so callers must
    /// check for them afterwards.
    /// </summary>
    public void ProcessChatMessages(UserStatistics statistics, Dictionary<string, object> channelDetail, List<string> chatIds, 
      ThreadExceptionCallback threadExceptionCallback)
    {
      ThrowIf.Argument.IsNull(statistics, "statistics");
      ThrowIf.Argument.IsEmpty(channelDetail, "channelDetail");
      ThrowIf.Argument.IsNull(chatIds, "conversationIds");

      _logger.Debug("ProcessChatMessages : Chat Ids {0}" , chatIds.Count);

      // An empty id list produces no document and no export record.
      if (chatIds.Count == 0)
      {
        return;
      }

      InternalDocument internalDoc;
      byte[] file;
        
      try
      {
        string queue = string.Empty; 
        string channelGroup = string.Empty; 
        string channelUnitMailbox = string.Empty;
        string channelName = string.Empty;
        
        // Each channel key is optional. When a key is present, its value must be non-empty; when
        // it is absent, the value stays an empty string.
        if (channelDetail.ContainsKey(Constants.COLUMN_QUEUE))
        {
          queue = channelDetail[Constants.COLUMN_QUEUE] != null ? channelDetail[Constants.COLUMN_QUEUE].ToString() : string.Empty;
          ThrowIf.Argument.IsEmpty(queue, Constants.COLUMN_QUEUE);
        }
        
        if (channelDetail.ContainsKey(Constants.COLUMN_CHANNEL_GROUP))
        {
          channelGroup =  channelDetail[Constants.COLUMN_CHANNEL_GROUP] != null ? channelDetail[Constants.COLUMN_CHANNEL_GROUP].ToString() : string.Empty;
          ThrowIf.Argument.IsEmpty(channelGroup, Constants.COLUMN_CHANNEL_GROUP);
        }
        
        if (channelDetail.ContainsKey(Constants.COLUMN_CHANNEL_UNIT_MAILBOX_EMAIL))
        {
          channelUnitMailbox = channelDetail[Constants.COLUMN_CHANNEL_UNIT_MAILBOX_EMAIL] != null ? channelDetail[Constants.COLUMN_CHANNEL_UNIT_MAILBOX_EMAIL].ToString() : string.Empty;
          ThrowIf.Argument.IsEmpty(channelUnitMailbox, Constants.COLUMN_CHANNEL_UNIT_MAILBOX_EMAIL);
        }
        
        if (channelDetail.ContainsKey(Constants.COLUMN_CHANNEL_NAME))
        {
          channelName = channelDetail[Constants.COLUMN_CHANNEL_NAME] != null ? channelDetail[Constants.COLUMN_CHANNEL_NAME].ToString() : string.Empty;
          ThrowIf.Argument.IsEmpty(channelName, Constants.COLUMN_CHANNEL_NAME);
        }

        MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, _logger, queue);

        // The export record is looked up under the document message type even though chats are
        // processed here. It is saved only after the file has been written.
        var id = ItemExporterBase.GetItemResultExport(_configuration, queue, User.ImportName, MessageType.REPORT_DOCUMENTS);

        internalDoc = Office365ConversationBuilder.CreateConversationDocument(_configuration, User.ImportName, 
          queue, channelGroup, channelUnitMailbox, channelName, null);
        
        file = Office365ConversationBuilder.CreateFile(_configuration, statistics, queue, channelGroup, 
          chatIds, User.ImportName);

        // A null file is only logged; the next line then throws, and that exception is logged by
        // the catch below and passed to the thread exception callback.
        if (file == null)
        {
          _logger.Debug($"ProcessChatMessages : Message file not produced for {queue} , {channelGroup} , {chatIds.Count}");
        }

        // now that the file data exists, record the size
        internalDoc.FileSize = file.Length;                  
        internalDoc.FileBytes = file;

        new DropboxFileExporter(_configuration, User, internalDoc.Id, MessageType.REPORT_CHATS)
          .ProcessInternalDocument(statistics, internalDoc, User);

        // store converted document paths with corresponding output file location            
        id.Save(true);

        // Reprocessing by the new document's id lets the migrator pick up the file that was just
        // exported.
        _dropboxImportProcessor.ReprocessDocuments(internalDoc.Id);
      }
      catch (Exception e)
      {
        _logger.Error(e, "ProcessChatMessages : Unable to process chat messages to Dropbox with exception : " + e.Message);
        if (threadExceptionCallback != null)
        {
          threadExceptionCallback(e);
        }
      }
      finally
      {
        file = null;
        internalDoc = null;
      }
    }


    /// <summary>
    /// The explicit interface properties forward to the base-class members, so the host's values
    /// reach the code above.
    /// </summary>
    UserConfiguration IImportMonitor.User
    {
      get
      {
        return User;
      }
      set
      {
        User = value;
      }
    }

    DisposableStreamGetter IImportMonitor.SourceStreamGetter
    {
      get
      {
        return SourceStreamGetter;
      }
      set
      {
        SourceStreamGetter = value;
      }
    }

    GetRefreshedSourceFileHash IImportMonitor.GetRefreshedFileHash
    {
      get
      {
        return GetRefreshedFileHash;
      }
      set
      {
        GetRefreshedFileHash = value;
      }
    }

    /// <summary>
    /// ProcessFolders decides whether CheckImport submits batches early, and it is passed on to
    /// every MigrateDocuments call.
    /// </summary>
    bool IImportMonitor.ProcessFolders
    {
      get
      {
        return ProcessFolders;
      }
      set
      {
        ProcessFolders = value;
      }
    }
  }
}
