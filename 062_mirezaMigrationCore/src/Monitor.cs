/*
 * Base state for migration monitors that run an import on a separate thread. A subclass starts
 * _importThread, and that thread records a failure through SetThreadException. The owner then
 * calls JoinImportThread to wait and CheckException to rethrow the recorded failure wrapped in
 * ImportThreadException. Checking before joining can miss a failure that has not been recorded
 * yet.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading;
using mireza.Common;
using System.Transactions;
using mireza.Common.Exceptions;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using mireza.Migration.Core.Groups;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.MigrationStats;
using ChilkatMime=Chilkat.Mime;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Records how one instance was modified, together with its original and modified times.
    /// </summary>
    public class ModifiedInstance
    {
        public ModifiedInstance()
        {}

        public ModifiedInstanceType ModificationType { get; set; }

        public DateTime OriginalDateTime { get; set; }

        public DateTime ModifiedDateTime { get; set; }
    }

    public class MonitorBase
    {
        protected const int MAXBATCHCOUNT = 100;
        protected const int MAXBATCHSIZE = 1048576;
        protected const int MAXSINGLEMAILSIZE = 10485760;
        protected const string MAILSEMAPHORENAME = @"Global\CTS-LargeMailSemaphore";

        protected const int MAXLARGEIMPORTTHREADCOUNT = -1;
        protected long _mailBatchSize;
        /// <summary>
        /// Ids already exported, one list each for mail, documents and chat messages. The
        /// references are readonly, so subclasses can add ids but cannot replace the lists.
        /// </summary>
        protected readonly List<string> ExportedMailIds = new List<string>();
        protected readonly List<string> ExportedDocumentIds = new List<string>();
        protected readonly List<string> ExportedChatMessageIds = new List<string>();

        protected Thread _importThread;
        public DisposableStreamGetter SourceStreamGetter { get; set; }
        public GetRefreshedSourceFileHash GetRefreshedFileHash { get; set; }
        protected Exception _ex;
        protected Configuration _configuration;
		public UserConfiguration User { get; set; }

		/// <summary>
		/// Lock object provided for subclasses; nothing in this class locks on it.
		/// </summary>
		protected readonly object SyncRoot = new object();
		# region private properties

		private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

		private bool processFolders = true;

		public bool ProcessFolders
		{
			get
			{
				return processFolders;
			}
			set
			{
				processFolders = value;
			}
		}

		#endregion

		/// <summary>
		/// Only the latest exception is kept; a later call overwrites an earlier one.
		/// </summary>
		public void SetThreadException(Exception ex)
		{
			_ex = ex;
		}

		/// <summary>
		/// Blocks until the import thread ends. Join has no timeout; if it throws, the exception is
		/// discarded and the loop joins again while the thread is still alive. A null or finished
		/// thread returns at once, and only a finished thread is logged.
		/// </summary>
		protected void JoinImportThread(IUserStatistics statistics)
        {
            if (_importThread != null && _importThread.IsAlive)
            {
                while (_importThread.IsAlive)
                {
                    var startTime = DateTime.Now;
                    logger.Debug(@" JoinImportThread: Start");
                    try { _importThread.Join(); } catch { };
                    logger.Debug(@" JoinImportThread: Exit, Waitime {durationMs}", (long)((TimeSpan)(DateTime.Now - startTime)).TotalMilliseconds);
                }
            }
            else
            {
                if (_importThread != null)
                    logger.Debug(@" JoinImportThread: Thread not active");
            }
        }
   

        /// <summary>
        /// Throws with the stored message and keeps the original as the inner exception. _ex is not
        /// cleared, so later calls throw again.
        /// </summary>
        protected void CheckException()
        {
            if (_ex != null)
            {
                throw new ImportThreadException(_ex.Message, _ex);
            }
        }
    }
}
