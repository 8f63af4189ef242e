/*
 * Declares a per-user import monitor that is disposable. It holds the user, a getter for the
 * source stream and a refresher for the file hash. It has processing hooks for each item kind,
 * PreProcess and PostProcess calls, destination checks and API counters. A factory builds one from
 * configuration, user and statistics, optionally without initialisation.
 */
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core.Interfaces
{
   /// <summary>
   /// Wraps the stream delegate in a disposable holder, so the caller can release it after reading.
   /// </summary>
   public interface IDisposableSourceStream : IDisposable
   {
      GetSourceStreamDelegate Stream { get; }
   }

   public interface IImportMonitor : IDisposable
   {
      UserConfiguration User { get; set; }
      DisposableStreamGetter SourceStreamGetter { get; set; }
      GetRefreshedSourceFileHash GetRefreshedFileHash { get; set; }
      bool ProcessFolders { get; set; }

      void PreProcess(IUserStatistics statistics, bool forceInitialise = true, bool forceInitialiseDocumentImporter = false);

      /// <summary>
      /// keyValues defaults to null, so implementations must cope with no dictionary.
      /// </summary>
      void CheckImport(
         string id,
         long messageSize,
         IUserStatistics statistics,
         MessageType messageType,
         Dictionary<string, object> keyValues = null);

      void ProcessStoredIds(IUserStatistics statistics, MessageType messageType, Dictionary<string, object> keyValues = null);

      void ProcessCalendar(IUserStatistics statistics);

      void ProcessContacts(IUserStatistics statistics, bool systemAddressBook);

      void ProcessSites(IUserStatistics statistics);

      void ProcessTasks(IUserStatistics statistics);

      void ProcessUserItems(IUserStatistics statistics);

      void ProcessGroup(InternalSystemGroup group, IUserStatistics statistics);

      void ProcessNotes(IUserStatistics statistics);

      void ProcessDocument(string id, IUserStatistics statistics);

      void PostProcess(IUserStatistics statistics);

      void PostExportComplete(IUserStatistics statistics);

      bool HadDestinationItem(MessageType type, string id, DateTime? date = null, string sourceId = null);

      string GetUserStableId(UserConfiguration user);

      IDictionary<string, long> GetApiStats();
   }

   public interface IImportMonitorFactory
   {
      /// <summary>
      /// preventInitialisation defaults to false, so a monitor is initialised unless the caller
      /// asks otherwise.
      /// </summary>
      IImportMonitor GetImportMonitor(
         Configuration configuration,
         UserConfiguration user,
         UserStatistics statistics,
         bool preventInitialisation = false);
   }
}
