/*
 * Wraps MigrationResultHddRepository, which it builds from the given storage manager, and passes
 * each call as a delegate to the retry executer with a label naming the operation. Return values
 * and exceptions come back through the executer.
 */
using System;
using System.IO;
using MelveVia.Grpc.Common.Interfaces;
using mireza.Common;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.Repositories
{
	public class MigrationResultRetryHddRepository : IMigrationResultRepository
	{
		private readonly MigrationResultHddRepository _baseRepository;
		private readonly IRetryExecuter _retryExecuter;

		public MigrationResultRetryHddRepository(IStorageLocationManager storage, IRetryExecuter retryExecuter) 
		{
			if (retryExecuter == null)
				throw new ArgumentNullException("retryExecuter");
			this._retryExecuter = retryExecuter;
			// A null storage manager is rejected by the inner repository's constructor.
			this._baseRepository = new MigrationResultHddRepository(storage);
		}

		public int Insert(int archiveId, DateTime dateTime, Stream results)
		{
			// If the executer runs this more than once, a seekable stream is rewound by each inner
			// Insert, while a non-seekable one continues from where the previous attempt stopped.
			return this._retryExecuter.Execute(() => this._baseRepository.Insert(archiveId, dateTime, results), "Insert Migration Result");
		}

		public MigrationResultEntry Get(int archiveId)
		{
			// Each run opens a new file stream, and the caller owns the one that is returned.
			return this._retryExecuter.Execute(() => this._baseRepository.Get(archiveId), "Get Migration Result");
		}

		public void Delete(int archiveId)
		{
			this._retryExecuter.Execute(() => this._baseRepository.Delete(archiveId), "Delete Migration Result");
		}
	}
}
