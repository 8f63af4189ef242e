/*
 * Loads the stored documents of one import and hands them to the Box migration service. Locked
 * imports run one by one on the calling thread, in path-length order. All other imports run on a
 * bounded set of threads that stream file contents. ImportDocuments drives both paths and turns
 * any failure into an error callback or a rethrow. MigrateDocuments covers the sequential path and
 * TransferDocument uploads one file. Worker threads share the batch and the active-thread counter
 * with the loop that starts them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using mireza.Migration.Core;
using mireza.Common;
using NLog;


sealed class DocumentMigrator
     {
     private static readonly Logger logger = LogManager.GetLogger(@"BoxImporter");
     private Configuration configuration;
     private readonly IDbAccess dbAccess;
     private readonly BoxDocumentMigrationService migrationService;
     private readonly mireza.Migration.Core.UserConfiguration userConfiguration;

     public DocumentMigrator(Configuration configuration, BoxDocumentMigrationService migrationService, mireza.Migration.Core.UserConfiguration userConfiguration)
          {
          this.configuration = configuration;
          this.migrationService = migrationService;
          this.userConfiguration = userConfiguration;
          // This access is bound to the import name and the InternalDocument type. It lists
          // entries when no ids are given and records failed uploads.
          dbAccess = mireza.Migration.Core.DbAccessFactory.Create(this.configuration, typeof(mireza.Migration.Core.InternalDocument), this.userConfiguration.ImportName, true, false);
          }

     public void ImportDocuments(mireza.Migration.Core.UserStatistics statistics, List<string> documentIds, ErrorCallback errorCallback, DisposableStreamGetter streamGetter, bool importLocked)
          {
          try
               {
               // This first value only fixes the anonymous type. Every later assignment must use
               // the same member names and types to replace it. The worker lambdas capture this
               // variable, so a worker publishes an error by swapping in a new batch.
               var batch = new
                    {
                    Documents = null as Dictionary<string, mireza.Migration.Core.InternalDocument>,
                    Error = null as Exception
                    };
               // A null list loads every entry of this import whose ImportLocked flag equals
               // importLocked. An empty list imports nothing.
               if (documentIds == null)
                    {
                    Dictionary<string, Object> filter = new Dictionary<string, Object>() { { @"ImportName", userConfiguration.ImportName }, { @"ImportLocked", importLocked } };
                    documentIds = dbAccess.GetEntries(filter, false).Select(entry => entry.Id).ToList();
                    }

               batch = new
                    {
                    Documents = new Dictionary<string, mireza.Migration.Core.InternalDocument>(),
                    Error = (Exception)null,
                    };

               logger.Debug(string.Format(@"x {0}", documentIds.Count));
               foreach (string documentId in documentIds)
                    {
                    var loadedDocument = new mireza.Migration.Core.InternalDocument(configuration, userConfiguration.ImportName);
                    loadedDocument.Load(documentId);
                    // Documents are keyed by OriginalLocation. Two documents with the same
                    // location make Add throw, which ends the whole import in the outer catch.
                    batch.Documents.Add(loadedDocument.OriginalLocation, loadedDocument);
                    }
               // Locked imports need no stream getter. Their error is carried through the batch
               // and rethrown to the outer catch.
               if (importLocked)
                    {
                    try
                         {
                         MigrateDocuments(batch.Documents);
                         }
                    catch (Exception migrationError)
                         {
                         batch = new
                              {
                              Documents = batch.Documents,
                              Error = migrationError
                              };
                         }
                    if (batch.Error != null)
                         throw batch.Error;
                    }
               else
                    {
                    int activeThreads = 0;
                    foreach (string documentKey in batch.Documents.Keys)
                         {
                         // A global stop request fails the import. A recorded worker error stops
                         // new threads from starting, but threads already running still finish.
                         if (mireza.Migration.Core.Controller.Stop)
                              throw new Exception("[operation-was-stopped]");
                         if (batch.Error != null)
                              break;
                         MemoryUtils.CheckMemoryAvailableToPerformOperation(configuration, logger, documentKey);
                         logger.Debug(string.Format(@"b {0} {1}", activeThreads, configuration.DocumentsThreadCount));

                         // Polls every 100 ms until a slot frees. With DocumentsThreadCount 4 and
                         // four threads running, the fifth document waits here. A count of zero or
                         // below keeps it waiting.
                         while (activeThreads >= configuration.DocumentsThreadCount)
                              Thread.CurrentThread.Join(100);
                         // The counter is raised before the thread starts and lowered in that
                         // thread's finally block.
                         Interlocked.Increment(ref activeThreads);
                         logger.Debug(string.Format(@"c {0}", activeThreads));

                         new Thread((ThreadStart)delegate
                         {
                              mireza.Migration.Core.InternalDocument document = batch.Documents[documentKey];
                              try
                              {
                                   mireza.Migration.Core.DocumentLocationType streamType = document.StreamType;
                                   // Only the four download and export location types are handled.
                                   // Any other type fails the thread, and through the batch error,
                                   // the whole import.
                                   switch (streamType)
                                   {
                                        case mireza.Migration.Core.DocumentLocationType.ViaDownload:
                                        case mireza.Migration.Core.DocumentLocationType.ViaExport:
                                        case mireza.Migration.Core.DocumentLocationType.ViaDownloadUrl:
                                        case mireza.Migration.Core.DocumentLocationType.ViaExportUrl:
                                             {
                                                  if (streamGetter == null)
                                                       throw new ExportException("[documents-location-data-mismatch]");
                                                  TransferDocument(document, statistics, streamGetter);
                                                  break;
                                             }
                                        default:
                                             throw new ArgumentOutOfRangeException("streamLocationType");
                                   }
                              }
                              catch (Exception threadError)
                              {
                                   // If several threads fail, the last assignment here is the
                                   // error that gets rethrown.
                                   batch = new
                                        {
                                             Documents = batch.Documents,
                                             Error = threadError
                                        };
                              }
                              finally
                              {
                                   // Runs even when the transfer fails, so the slot is always
                                   // released.
                                   MemoryUtils.FlushMemory(true, logger);
                                   Interlocked.Decrement(ref activeThreads);
                                   logger.Debug(string.Format(@"d {0}", activeThreads));
                              }
                         }).Start();
                         }

                    logger.Debug(string.Format(@"y {0}", activeThreads));
                    // Waits for every started thread to release its slot before checking for an
                    // error.
                    while (activeThreads > 0)
                         {
                         Thread.CurrentThread.Join(100);
                         }
                    if (batch.Error != null)
                         throw batch.Error;
                    }
               }
          catch (Exception ex)
               {
               logger.Error(ex, @"Transfer process failed :"+ex.Message);
               // With a callback, the failure is wrapped and passed on instead of thrown. Without
               // one, the original exception is rethrown.
               if (errorCallback != null)
                    errorCallback(new Exception(string.Format(@"Transfer process Failed: {0}", ex.Message), ex));
               else
                    throw;
               }
          }

     private void MigrateDocuments(Dictionary<string, mireza.Migration.Core.InternalDocument> documents)
          {
          // Orders by the length of the alphabetically first folder name joined to the title, so
          // shorter paths go first. Folder "A" with title "doc" gives "A/doc", length 5. A
          // document with no folders gives "/doc", length 4.
          var orderedDocuments = documents.Values.OrderBy(document => string.Join(@"/", document.FolderNames.OrderBy(folderName => folderName).FirstOrDefault(), document.Title).Length);
          logger.Debug(@"\n\nStart load documents phase: ");
          foreach (mireza.Migration.Core.InternalDocument document in orderedDocuments)
               {
               logger.Debug(@"TransferDocument: " + document.Id);
               migrationService.MigrateDocument(document);
               }
          }

     private void TransferDocument(mireza.Migration.Core.InternalDocument document, mireza.Migration.Core.UserStatistics statistics, DisposableStreamGetter streamGetter)
          {
          try
               {
               // Folders have no content to stream and produce no result.
               if (!document.IsFolder)
                    {
                    logger.Debug(@"TransferSingleDocument " + document.Id);

                    using (IDisposableSourceStream source = streamGetter())
                         {
                         // Streams the whole file, from offset 0 for FileSize bytes. The source's
                         // Stream method is also passed to the service as a delegate.
                         using (Stream stream = source.Stream(document, 0, document.FileSize))
                              {
                              migrationService.UploadFile(document, stream, source.Stream);
                              }
                         }
                    }
               }
          catch (Exception ex)
               {
               // A failure is stored as a 500 error result for this document and not rethrown. One
               // bad file therefore neither sets the batch error nor stops other threads.
               logger.Warn(ex, @"TransferDocument Failed: " + document.Title + @" Id: " + document.Id + @" " + ex.Message);
               ItemResultsHelper.ProcessResults(configuration, dbAccess, statistics, new BatchResult[] { new BatchResult(document.Id, 500, ex.Message, null, null) }, MessageType.Error, userConfiguration.ImportName);
               }
          }
     }
